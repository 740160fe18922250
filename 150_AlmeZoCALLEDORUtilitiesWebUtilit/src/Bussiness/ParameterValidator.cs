/*
 * Checks the fields of a user-defined suspicious object before it is converted and sent on.
 * UDSOFiledValidate runs the type, content, notes and scan action checks in that order and stops
 * at the first failure. The content check dispatches on the lowercased type to the IPv4, URL,
 * SHA-1 or domain validator. ValidateURL relies on ValidateHostname and ValidatePort, and
 * ValidateHostname reuses ValidateIPv4 and ValidateIPv6 for address hosts. Limits and patterns
 * come from UDSOCommonDef. A failure is written to the class logger, and the caller only sees
 * false.
 */
using log4net;
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPIUserDefinedSOUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness
{
    // Named UDSOParameterValidator here: 115 has another class ParameterValidator (static, syslog checks) in this namespace.
    public class UDSOParameterValidator
    {
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(UDSOParameterValidator));

        /// <summary>
        /// The order matters: type is checked first, so content is only matched against a type that
        /// passed the length check. A null type throws at ToLower here; a null scan_action fails below.
        /// </summary>
        public bool UDSOFiledValidate(UDSOEntity udso)
        {
             //type, content, notes, scan_action
            if (!UDSOFiledValidateType(udso.type.ToLower()))
            {
                return false;
            }
            // This check is reached only when the type is at most 64 characters. A type that names
            // none of the four SOType values passes the length check but fails here, because the
            // content check has no branch for it, and that is how unknown types are rejected.
            if (!UDSOFiledValidateContent(udso.type.ToLower(), udso.content))
            {
                return false;
            }
            if(!UDSOFiledValidateNotes(udso.notes))
            {
                return false;
            }
            // scan_action is lowercased with a null-conditional, so a null value reaches the scan
            // action check as null and is rejected there instead of throwing.
            if(!UDSOFiledValidateScanAction(udso.type.ToLower(), udso.scan_action?.ToLower()))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// This checks length only. A type of 64 characters or fewer passes even when it is empty
        /// or unknown, and a null type throws at Length.
        /// </summary>
        public bool UDSOFiledValidateType(String type)
        {
            bool ret = false;

            // length check
            if (type.Length > UDSOCommonDef.MAX_LENGTH_TYPE)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: The length of 'type' is more than expected.", GetType().Name, MethodBase.GetCurrentMethod().Name);
                return ret;
            }
            
            ret = true;
            m_Logger.DebugFormat("__{0}__: {1}: ret = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ret);
            return ret;
        }

        /// <summary>
        /// The comparisons use ==, which is ordinal and case-sensitive, so the caller must pass the
        /// type already lowercased. For example "IP" matches nothing while "ip" selects
        /// ValidateIPv4. A type matching none of the four branches leaves ret false.
        /// </summary>
        public bool UDSOFiledValidateContent(String type, String content)
        {
            bool ret = false;

            // Enum.GetName gives the member name, for example "file_sha1" for SOType.file_sha1, so
            // the accepted type strings are exactly the four enum names.
            if (type == Enum.GetName(typeof(SOType), (int)SOType.ip))
            {
                ret = ValidateIPv4(content);
            }
            else if (type == Enum.GetName(typeof(SOType), (int)SOType.url))
            {
                ret = ValidateURL(content);
            }
            else if (type == Enum.GetName(typeof(SOType), (int)SOType.file_sha1))
            {
                ret = ValidateFileSHA1(content);
            }
            else if (type == Enum.GetName(typeof(SOType), (int)SOType.domain))
            {
                ret = ValidateDomain(content);
            }

            m_Logger.DebugFormat("__{0}__: {1}: ret = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ret);
            return ret;
        }

        /// <summary>
        /// Null and empty notes are accepted. Only text longer than 256 characters fails.
        /// </summary>
        public bool UDSOFiledValidateNotes(String notes)
        {

            bool ret = false;

            if (notes != null && notes.Length > UDSOCommonDef.MAX_LENGTH_NOTES)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: The length of 'notes' is more than expected.", GetType().Name, MethodBase.GetCurrentMethod().Name);
                return ret;
            }

            ret = true;
            return ret;
        }

        /// <summary>
        /// Null, empty and anything over 64 characters are rejected. Whether the text names a
        /// ScanAction member is not checked here; that is left to MapScanActionValue in
        /// UDSOConvertor.
        /// </summary>
        public bool UDSOFiledValidateScanAction(String type, String scan_action)
        {

            bool ret = false;

            if (string.IsNullOrEmpty(scan_action))
            {
                return ret;
            }

            // length check
            if (scan_action.Length > UDSOCommonDef.MAX_LENGTH_SCAN_ACTION)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: The length of 'scan_action' is more than expected.", GetType().Name, MethodBase.GetCurrentMethod().Name);
                return ret;
            }

            ret = true;
            m_Logger.DebugFormat("__{0}__: {1}: ret = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ret);
            return ret;
        }

        /// <summary>
        /// Validate if the given url is valid. (The URL have to start with http or https)
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public bool ValidateURL(string url)
        {
            bool ret = false;
            bool urlPass = false;
            bool hostNamePass = false;
            bool portPass = false;

            // "" or null or only space
            if (string.IsNullOrWhiteSpace(url))
            {
                m_Logger.ErrorFormat("__{0}__: {1}: The URL cannot be Null or ''; URL={2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, url);
                return false;
            }

            // url have to start with http or https
            if ((url.StartsWith(UDSOCommonDef.HTTP)) || (url.StartsWith(UDSOCommonDef.HTTPS)))
            {
                urlPass = true;
            }
            else
            {
                m_Logger.ErrorFormat("__{0}__: {1}: The URL have to start with 'http://' or 'https://'; URL={2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, url);
                return false;
            }

            // url cannot contain "＊" or "*"
            if ((url.Contains(UDSOCommonDef.FULL_WIDTH_ASTERISK)) || (url.Contains(UDSOCommonDef.ASTERISK)))
            {
                m_Logger.ErrorFormat("__{0}__: {1}: The URL cannot contain '*' and '＊'; URL={2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, url);
                return false;
            }

            try
            {
                // new Uri throws on text it cannot parse, and the catch below turns that into
                // false.
                var Url = new Uri(url);

                // validate host name
                if (ValidateHostname(Url.Host))
                {
                    hostNamePass = true;
                }
                else
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: The host name of URL does not pass the validation.; URL={2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, url);
                }

                if ((ValidatePort(Url.Port)) || (Url.Port == -1))
                {
                    portPass = true;
                }
                else
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: The port of URL does not pass the validation.; URL={2}", GetType().Name, System.Reflection.MethodBase.GetCurrentMethod().Name, url);
                }

                // The host and port checks both run before this combined test, so a single URL can
                // log both failures.
                if (urlPass && hostNamePass && portPass)
                {
                    ret = true;
                }


            }
            catch (Exception e)
            {
                ret = false;
                m_Logger.ErrorFormat("__{0}__: {1}: exception:{2}", GetType().Name, MethodBase.GetCurrentMethod().Name, e.Message);
            }

            return ret;
        }


        /// <summary>
        /// Check the given SHA1 is valid or not. 
        /// </summary>
        /// <param name="file_sha1"></param>
        /// <returns></returns>
        public bool ValidateFileSHA1(string file_sha1)
        {
            bool ret = false;

            // "" or null or only space
            if (string.IsNullOrWhiteSpace(file_sha1))
            {
                return ret;
            }

            // length check
            if (file_sha1.Length > UDSOCommonDef.MAX_LENGTH_FILE_SHA1)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: The length of 'file_sha1' is more than expected.", GetType().Name, MethodBase.GetCurrentMethod().Name);
                return ret;
            }

            // format
            Regex reSHA1 = new Regex("([a-fA-F0-9]{40})", RegexOptions.Compiled);
            if (reSHA1.Match(file_sha1).Success)
            {
                ret = true;
            }
            else
            {
                m_Logger.ErrorFormat("__{0}__: {1}:Invalid file_sha1 format.", GetType().Name, MethodBase.GetCurrentMethod().Name);
            }

            return ret;
        }

        /// <summary>
        /// Validate if the given domain is valid. 
        /// "" ,length < 253, not contains invalid chars,
        /// </summary>
        /// <param name="domain"></param>
        /// <returns></returns>
        public bool ValidateDomain(string domain)
        {
            // "" or null or only space
            if (string.IsNullOrWhiteSpace(domain))
            {
                return false;
            }

            // length check
            if (domain.Length > UDSOCommonDef.MAX_LENGTH_DOMAIN)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: #0 The length of 'domain' is more than expected. domain={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, domain);
                return false;
            }

            // check invalid chars
            Regex reInvalidHostName = new Regex(UDSOCommonDef.RE_INVALID_HOSTNAME_CHARS);
            if (reInvalidHostName.IsMatch(domain))
            {
                m_Logger.ErrorFormat("__{0}__: {1}: #1 The domain does not pass the validation. domain={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, domain);
                return false;
            }

            // cannot end with "."
            var subDomains = domain.Split('.');
            if (string.IsNullOrEmpty(subDomains[subDomains.Length - 1]))
            {
                m_Logger.ErrorFormat("__{0}__: {1}: #2 The domain cannot end with '.' domain={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, domain);
                return false;
            }

            // top level subdomain cannot be a number. 
            var lastRe = new Regex(UDSOCommonDef.RE_NUMBER);

            // RE_NUMBER matches a label of exactly one digit, and the test only runs when the
            // domain has at least one dot. So "host.7" fails, while the single label "7" passes.
            if (subDomains.Length > 1)
            {
                if (lastRe.IsMatch(subDomains[subDomains.Length - 1]))
                {
                    m_Logger.ErrorFormat("__{0}__: {1}: #3 The domain does not pass the validation. domain={2}", GetType().Name, MethodBase.GetCurrentMethod().Name, domain);
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Validate if the given IP is a valid ipV4. 
        /// </summary>
        /// <param name="ipStr"></param>
        /// <returns></returns>
        public bool ValidateIPv4(string ipStr)
        {
            IPAddress ip;
            if (string.IsNullOrWhiteSpace(ipStr))
            {
                return false;
            }

            if (ipStr.Split('.').Length != 4)
            {
                return false;
            }

            return System.Net.IPAddress.TryParse(ipStr, out ip);
        }

        /// <summary>
        /// Validate if the given IP is a valid ipV6. 
        /// </summary>
        /// <param name="ipStr"></param>
        /// <returns></returns>
        public bool ValidateIPv6(string ipStr)
        {
            IPAddress ip;
            if (string.IsNullOrWhiteSpace(ipStr))
            {
                return false;
            }

            if (IPAddress.TryParse(ipStr, out ip))
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                {
                    // ip is an IPv6 address
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Accepts 1 through 65535 inclusive. Null, 0 and -1 fail, which is why ValidateURL also
        /// checks -1 itself.
        /// </summary>
        public bool ValidatePort(int? port)
        {
            if (port == null)
            {
                return false;
            }

            if ((port >= 1) && (port <= 65535))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Validate if the given host name is valid. 
        /// </summary>
        /// <param name="hostName"></param>
        /// <returns></returns>
        public bool ValidateHostname(string hostName)
        {
            if (string.IsNullOrWhiteSpace(hostName))
            {
                return false;
            }


            // Uri.CheckHostName classifies the text. Dns and Basic names are accepted as they are.
            // IPv4 and IPv6 hosts are checked again by this class's own validators, so an IPv4
            // host must also have four dotted parts.
            switch (Uri.CheckHostName(hostName))
            {

                case UriHostNameType.Unknown:
                    return false;

                case UriHostNameType.Basic:
                case UriHostNameType.Dns:
                    return true;

                case UriHostNameType.IPv4:
                    return ValidateIPv4(hostName);

                case UriHostNameType.IPv6:
                    return ValidateIPv6(hostName);

                default:
                    return false;
            }
        }

    }
}
