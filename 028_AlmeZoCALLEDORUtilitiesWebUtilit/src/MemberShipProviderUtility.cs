/*
 * Resolves an install path once from a system configuration XML wrapper, builds a web.config
 * location from it, and converts hex strings to bytes. Both lookups cache in static fields that
 * use the empty string to mean "not loaded yet", and the location lookup calls the install-path
 * lookup first.
 */
using System.Globalization;

using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership
{
    public class MemberShipProviderUtility
    {
        //TMS install path
        const string INSTALL_PATH = "m_strTMS_InstallPath";

        //web.config path
        const string WEB_CONFIGURE_PATH = @"WebUI\WebApp\Web.Config";

        public static string GetInstallPath()
        {
            // If the lookup returns empty, the check stays true and the file is read again on the
            // next call.
            if (m_InstallPath == string.Empty)
            {
                SystemConfigurationXmlWrapper _xmlwrapper = new SystemConfigurationXmlWrapper();
                _xmlwrapper.LoadFromFile("");
                m_InstallPath = _xmlwrapper.GetValueByParameterName(INSTALL_PATH);
            }

            return m_InstallPath;
        }

        public static string GetLoggerLocation()
        {
            if (m_LoggerLocation == string.Empty)
            {
                // Plain concatenation adds no separator, so the install path must already end with
                // one.
                m_LoggerLocation = GetInstallPath() + WEB_CONFIGURE_PATH;
            }

            return m_LoggerLocation;
        }

        private static string m_InstallPath = string.Empty;
        private static string m_LoggerLocation = string.Empty;

        /// <summary> 
        /// 十六进制格式字符串转成byte数组
        /// </summary>
        /// <param name="strHex">十六进制格式字符串</param>
        /// <returns>byte数组</returns>
        public static byte[] ConvertHexStringToByteArray(string strHex)
        {
            // Integer division drops a trailing odd character; "0AFF" gives 2 bytes, 0x0A and
            // 0xFF.
            int bLength = strHex.Length / 2;
            byte[] arrBytes = new byte[bLength];

            for (int i = 0; i < bLength; i++)
            {
                // A pair that is not hex makes byte.Parse throw FormatException.
                arrBytes[i] = byte.Parse(strHex.Substring(2 * i, 2), NumberStyles.HexNumber);
            }
            return arrBytes;
        }
    }
}
