/*
 * Turns a validated user-defined suspicious object into the JSON shape of the older request
 * format. ConvertToPreviousUDSORequestFormat maps the lowercased type to an SOType, picks the
 * scan-action property name for that type, and maps the scan action to its numeric code. It builds
 * the JObject only when all three mappings succeed. The mapping methods report failure through a
 * ref flag or an empty string instead of throwing. The file also holds the constant tables for
 * those property names and for the validator's limits and patterns.
 */
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Reflection;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPIUserDefinedSOUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Bussiness
{
    public class UDSOConvertor
    {
        private readonly ILog m_Logger = LogManager.GetLogger(typeof(UDSOConvertor));
        private UDSOParameterValidator pv = new UDSOParameterValidator();
        


        public string ConvertToPreviousUDSORequestFormat(UDSOEntity newFormat, ref bool isConvertSuccess)
        {
            m_Logger.DebugFormat("__{0}__: {1}: Enter Function", GetType().Name, MethodBase.GetCurrentMethod().Name);

            bool isMappedSuccess = false;
            var mappedType = MapType(newFormat.type.ToLower(), ref isMappedSuccess);
            
            var scanActionKey = MapScanActionKey(mappedType);
            var scanActionValue = MapScanActionValue(mappedType, newFormat.scan_action.ToLower());

            // mapping error
            if ((!isMappedSuccess) || (string.IsNullOrEmpty(scanActionKey)) || (string.IsNullOrEmpty(scanActionValue)))
            {
                isConvertSuccess = false;
                return string.Empty;
            }
            isConvertSuccess = true;
            // create previous format json.
            var previousFormat = new JObject();
            previousFormat.Add("OT", (int)ObjectType.ltSO);
            // G carries the enum's numeric value: ip 0, url 1, file_sha1 2, domain 3.
            previousFormat.Add("G", (int)mappedType);
            previousFormat.Add("SuspiciousObject", newFormat.content);
            previousFormat.Add("Notes", newFormat.notes);
            previousFormat.Add(scanActionKey, scanActionValue);

            m_Logger.DebugFormat("__{0}__: {1}: Leave Function. Mapping to {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, previousFormat.ToString());

            return previousFormat.ToString();
        }

        /// <summary>
        /// Enum.Parse here is case-sensitive, hence the lowercased input. It also accepts a numeric
        /// string such as "3", although in UserDefinedSOService the validator has already limited
        /// type to the four names. On failure the flag stays false and the returned SOType.ip
        /// carries no meaning.
        /// </summary>
        public SOType MapType(string type, ref bool isMappedSuccess)
        {
            SOType mappedType = SOType.ip;
            isMappedSuccess = false;

            try
            {
                mappedType = (AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPIUserDefinedSOUtility.SOType)Enum.Parse(typeof(AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPIUserDefinedSOUtility.SOType), type);
            
                isMappedSuccess = true;
                m_Logger.DebugFormat("__{0}__: {1}: {2} mapping to {3}", GetType().Name, MethodBase.GetCurrentMethod().Name, type, mappedType.ToString());
            }
            catch (Exception e)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Mapping fail.", GetType().Name, MethodBase.GetCurrentMethod().Name, e.Message);
            }

            return mappedType;
        }

        /// <summary>
        /// Returns the property name the older JSON uses for this type's scan action. A value
        /// outside the four members leaves an empty string, which makes the conversion fail.
        /// </summary>
        public string MapScanActionKey(SOType mappedType)
        {
            String mappedScanActionKey = String.Empty;
            try
            {

                switch (mappedType)
                {
                    case SOType.ip:
                        mappedScanActionKey = ScanActionCommonDef.IP_SCAN_ACTION;
                        break;
                    case SOType.url:
                        mappedScanActionKey = ScanActionCommonDef.URL_SCAN_ACTION;
                        break;

                    case SOType.file_sha1:
                        mappedScanActionKey = ScanActionCommonDef.FILE_SCAN_ACTION;
                        break;
                    case SOType.domain:
                        mappedScanActionKey = ScanActionCommonDef.DOMAIN_SCAN_ACTION;
                        break;
                }
                m_Logger.DebugFormat("__{0}__: {1}: {2} mapping to {3}", GetType().Name, MethodBase.GetCurrentMethod().Name, mappedType.ToString(), mappedScanActionKey);

            }
            catch (Exception e)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Mapping fail.", GetType().Name, MethodBase.GetCurrentMethod().Name, e.Message);
                return string.Empty;
            }

            return mappedScanActionKey;
        }

        /// <summary>
        /// Parses the action name into ScanAction (log 1, block 2, quarantine 3). Block is then
        /// raised to 4 for ip, url and domain but stays 2 for file_sha1. For example, ("domain",
        /// "block") gives "4", ("file_sha1", "block") gives "2" and ("ip", "log") gives "1". An
        /// unknown name makes Enum.Parse throw, and the method returns an empty string.
        /// </summary>
        public string MapScanActionValue(SOType mappedType, string scanAction)
        {
            // log, block, quarantine
            Int32 mappedSOScanActionValue;
            try
            {
                mappedSOScanActionValue = (Int32)Enum.Parse(typeof(AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPIUserDefinedSOUtility.ScanAction), scanAction);
                if (mappedSOScanActionValue.ToString() == ((int)ScanAction.block).ToString())
                {
                    if ((mappedType == SOType.ip) || (mappedType == SOType.url) || (mappedType == SOType.domain))
                    {
                        mappedSOScanActionValue = 4/*_SOScanAction_IP_URL_Domain_Block*/;
                    }
                }


                m_Logger.DebugFormat("__{0}__: {1}: {2} mapping to {3}", GetType().Name, MethodBase.GetCurrentMethod().Name, scanAction, mappedSOScanActionValue.ToString());
            }
            catch (Exception e)
            {
                m_Logger.ErrorFormat("__{0}__: {1}: Mapping fail.", GetType().Name, MethodBase.GetCurrentMethod().Name, e.Message);
                return string.Empty;
            }
            return mappedSOScanActionValue.ToString();
        }

    }

    /// <summary>
    /// These are the scan-action property names in the older request, one per SOType, chosen by
    /// MapScanActionKey.
    /// </summary>
    internal static class ScanActionCommonDef
    {
        public const string IP_SCAN_ACTION = "IPScanAction";
        public const string URL_SCAN_ACTION = "URLScanAction";
        public const string FILE_SCAN_ACTION = "FileScanAction";
        public const string DOMAIN_SCAN_ACTION = "DomainScanAction";
    }


    /// <summary>
    /// These are the limits and patterns used by UDSOParameterValidator. 40 is the hex length of a
    /// SHA-1 digest, and 253 is the longest textual DNS domain name.
    /// </summary>
    internal static class UDSOCommonDef
    {
        public const int IP_URL_DOMAIN_BLOCK = 4;

        public const string HTTP = "http://";
        public const string HTTPS = "https://";
        public const int MAX_LENGTH_FILE_SHA1 = 40;
        public const int MAX_LENGTH_TYPE = 64;
        public const int MAX_LENGTH_URL = 2047;
        public const int MAX_LENGTH_DOMAIN = 253;
        public const int MAX_LENGTH_NOTES = 256;
        public const int MAX_LENGTH_SCAN_ACTION = 64;
        public const string FULL_WIDTH_ASTERISK = "＊";
        public const string ASTERISK = "*";
        /// <summary>
        /// A regex character class. ValidateDomain rejects a domain containing any one of these
        /// characters.
        /// </summary>
        public const string RE_INVALID_HOSTNAME_CHARS = "[$@#%^&*(){}+'\"!:<>?\\`~=|]";
        public const string RE_NUMBER = "^[0-9]$";
    }

}
