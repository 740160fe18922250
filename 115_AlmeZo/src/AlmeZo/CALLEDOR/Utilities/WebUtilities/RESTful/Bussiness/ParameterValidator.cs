/*
 * Static checks for the values a syslog-server configuration carries: address and host-name
 * strings, port, protocol, output format, hour and minute, and certificate content. Each check
 * returns false, or an error code, for null or blank input instead of throwing. ValidateHostname
 * routes to the IPv4 or IPv6 check depending on what Uri.CheckHostName reports. The boolean
 * certificate check wraps the coded one, which strips PEM labels, limits the length, decodes
 * Base64 and then tries to parse an X.509 certificate.
 */
using log4net;
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPISyslogForwarderUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness
{
    public static class ParameterValidator
    {
        #region private member
        private static readonly ILog m_Logger = LogManager.GetLogger(typeof(ParameterValidator));
        #endregion

        public static bool ValidateIPv4(string ipStr)
        {
            if (string.IsNullOrWhiteSpace(ipStr))
            {
                return false;
            }

            string[] splitValues = ipStr.Split('.');
            if (splitValues.Length != 4)
            {
                return false;
            }

            IPAddress parsedIPAddress;
            return IPAddress.TryParse(ipStr, out parsedIPAddress);
        }

        public static bool ValidateIPv6(string ipStr)
        {
            if (string.IsNullOrWhiteSpace(ipStr))
            {
                return false;
            }

            IPAddress parsedIPAddress;
            // Passes only when TryParse reads the text as an IPv6 address; a valid IPv4 string
            // fails here.
            if (IPAddress.TryParse(ipStr, out parsedIPAddress)
                && parsedIPAddress.AddressFamily == AddressFamily.InterNetworkV6)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike ValidateIPv4, it does not count dots, so any form IPAddress.TryParse accepts in
        /// either address family passes.
        /// </summary>
        public static bool IsIPAddress(string address)
        {
            IPAddress Convert;

            //Try to parse address string as IPAdress, return false if failed
            if (!IPAddress.TryParse(address, out Convert))
                return false;

            //Check IPAddress.AddressFamily property and return result
            if ((Convert.AddressFamily == AddressFamily.InterNetwork) || (Convert.AddressFamily == AddressFamily.InterNetworkV6))
                return true;
            else
                return false;
        }

        public static bool ValidateHostname(string hostName)
        {
            if (string.IsNullOrWhiteSpace(hostName))
            {
                return false;
            }

            // Uri.CheckHostName only classifies the text and does no lookup. A name such as
            // "syslog.local" passes as Dns, while text it reads as an address gets the matching
            // stricter check.
            switch(Uri.CheckHostName(hostName))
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

        /// <summary>
        /// Accepts 1 to 65535 inclusive; null, 0 and 65536 fail.
        /// </summary>
        public static bool ValidatePort(int? port)
        {
            if (port == null)
            {
                return false;
            }
            if (port >= 1 && port <= 65535)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Enum.IsDefined turns away a number cast into the enum that names no member.
        /// </summary>
        public static bool ValidateConnectProtocol(SyslogServreConnectProtocol? protocol)
        {
            if (protocol == null)
            {
                return false;
            }
            return Enum.IsDefined(typeof(SyslogServreConnectProtocol), protocol);
        }

        /// <summary>
        /// Same rule as the protocol check: null or a value with no named SyslogFormat member
        /// fails.
        /// </summary>
        public static bool ValidateSyslogOutputFormat(SyslogFormat? format)
        {
            if (format == null)
            {
                return false;
            }
            return Enum.IsDefined(typeof(SyslogFormat), format);
        }

        
        /// <summary>
        /// Accepts 0 through 24 inclusive, so 24 passes and 25 fails.
        /// </summary>
        public static bool ValidateHour(int? hour)
        {
            if (hour == null)
            {
                return false;
            }

            if (hour >= 0 && hour <= 24)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts 0 through 59 inclusive.
        /// </summary>
        public static bool ValidateMinute(int? minute)
        {
            if (minute == null)
            {
                return false;
            }

            if (minute >= 0 && minute <= 59)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reduces the coded result to a bool: only ValidateErrorCode.Valid gives true.
        /// </summary>
        public static bool ValidateCertificateContentString(string certContentBase64Str)
        {
            ValidateErrorCode errorCode = ValidateCertificateContentStringWithCode(certContentBase64Str);

            if (errorCode == ValidateErrorCode.Valid)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Checks run in order and the first failure decides the code. Blank input reports
        /// NotBase64String; after that come the length limit, Base64 decoding and certificate
        /// parsing.
        /// </summary>
        public static ValidateErrorCode ValidateCertificateContentStringWithCode(string certContentBase64Str)
        {
            if (string.IsNullOrWhiteSpace(certContentBase64Str))
            {
                return ValidateErrorCode.NotBase64String;
            }

            //remove beginning and ending label of cert file
            string stringWithOutCertificateLabel = certContentBase64Str.Replace("-----BEGIN CERTIFICATE-----", "").Replace("-----END CERTIFICATE-----", "");
            // Only tabs, CR and LF are removed here; spaces stay in and count toward the length.
            stringWithOutCertificateLabel = Regex.Replace(stringWithOutCertificateLabel, @"\t|\n|\r", "");

            // The 10240-character limit is measured after labels and line breaks are removed. For
            // example, a PEM body of 1,800 Base64 characters over 29 lines counts as 1,800.
            if (stringWithOutCertificateLabel.Length > 10240)
            {
                //No need to throw exception
                m_Logger.Info(string.Format("ParameterValidator: {0}: The certificate content is invalid. The length of base64 string exceeds {1}.",
                    MethodInfo.GetCurrentMethod().Name, 10240));

                return ValidateErrorCode.ExceedTheMaximum;
            }

            byte[] certArrayOfBytes = null;

            try
            {
                certArrayOfBytes = Convert.FromBase64String(stringWithOutCertificateLabel);
            }
            catch (Exception ex)
            {
                //No need to throw exception
                m_Logger.Info("ParameterValidator: " + MethodInfo.GetCurrentMethod().Name
                    + ": The certificate content is invalid. It is not a base64 string. Exception: " + ex.Message);

                return ValidateErrorCode.NotBase64String;
            }


            try
            {
                // The certificate is built only to see whether parsing throws; the object is not
                // used afterwards.
                X509Certificate2 cert = new X509Certificate2(certArrayOfBytes);
            }
            catch (Exception ex)
            {
                //No need to throw exception
                m_Logger.Info("ParameterValidator: " + MethodInfo.GetCurrentMethod().Name
                    + ": The certificate content is not a valid X509Certificate2 object. Exception: " + ex.Message);

                return ValidateErrorCode.NotX509CertFormat;
            }

            return ValidateErrorCode.Valid;
        }
    }
}
