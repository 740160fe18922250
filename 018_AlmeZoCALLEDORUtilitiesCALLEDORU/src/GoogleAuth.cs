/*
 * Implements time-based second-factor checks for one user's shared secret, using the
 * TwoFactorAuthenticator class from the Google.Authenticator library. The constructor stores the
 * secret, account and mail address, then reads the install path and language from system
 * configuration; later calls use those two values to find StringTable.xml, which supplies
 * localized titles and mail text. VerifyAccessCode checks a PIN with the library's default
 * tolerance, while emergency and confirmation codes go through the shared VerifyCode with a
 * ten-minute tolerance. GenerateSetupInfo returns a manual entry key and a Base64 QR image for
 * enrolling an authenticator app. The two Send methods mail the current PIN inside an HTML
 * template, catching and logging exceptions and returning false.
 */
namespace AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.TwoFactorAuthUtility
{
    using System;
    using System.Net;
    using Google.Authenticator;
    using log4net;
    using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
    using System.Web;
    using System.IO;

    /// <summary>
    /// Google authenticator implementation.
    /// </summary>
    public class GoogleAuth
    {
        /// <summary>
        /// Mail body template for the confirmation code mail
        /// </summary>
        private const string CONFIRMATION_MAIL_BODY_TEMPLATE = @"
            <div>
                    <p style=""margin: 10px; line-height:20px; font-size:14px;"">
                        <span style=""font-family:'Arial Normal', 'Arial';font-weight:400;"">
                            {0}
                        </span>
                    </p>
                    <p style=""margin: 10px; line-height:20px; font-size:14px;"">
                        <span style=""font-family:'Arial Normal', 'Arial';font-weight:400;"">
                            {1}
                        </span>
                    </p>
                    <p style=""margin: 10px; line-height:20px;""><span><br></span></p>
                    <p style=""margin: 10px; line-height:20px; font-size:20px;"">
                        <span style=""font-family:'Arial Normal', 'Arial';font-weight:400;"">
                            %Confirmation_Code%
                        </span>
                    </p>
                    <p style=""margin: 10px; line-height:20px;""><span><br></span></p>
                    <p style=""margin: 10px; line-height:20px; font-size:14px;"">
                        <span style=""font-family:'Arial Negreta', 'Arial Normal', 'Arial';font-weight:700;"">
                            {2}
                        </span>
                        <span style=""font-family:'Arial Normal', 'Arial';font-weight:400;"">
                            {3}
                        </span>
                    </p>
                    <p style=""margin: 10px; line-height:20px;""><span><br></span></p>
                    <p style=""margin: 10px; line-height:20px; font-size:14px;"">
                            <span style=""font-family:'Arial Normal', 'Arial';font-weight:400;"">{4}</span><br>
                            <span style=""font-family:'Arial Normal', 'Arial';font-weight:400;"">{5}</span>
                    </p>
                    <p style=""margin: 5px; line-height:20px;""><span><br></span></p>
                    <p style=""margin: 5px; line-height:20px; font-size:12px;"">
                        <span style=""color:#666666; font-family:'Arial Normal', 'Arial';font-weight:300;"">
                            {6}
                        </span>
                    </p>
            </div>
        ";

        /// <summary>
        /// Mail body template for the emergency code mail
        /// </summary>
        private const string EMERGENCY_MAIL_BODY_TEMPLATE = @"
                <div>
                    <p style=""margin: 10px; line-height:20px; font-size:14px;"">
                                <span style=""font-family:'Arial Normal', 'Arial';font-weight:400;"">{0}</span>
                    </p>
                    <p style=""margin: 10px; line-height:20px; font-size:14px;"">
                                <span style=""font-family:'Arial Normal', 'Arial';font-weight:400;"">{1}</span>
                    </p>
                    <p style=""margin: 10px; line-height:20px; font-size:14px;""><span><br></span></p>
                    <p style=""margin: 10px; line-height:20px; font-size:20px;"">
                        <span style=""font-family:'Arial Normal', 'Arial';font-weight:400;"">
                            %Emergency_Code%
                        </span>
                    </p>
                    <p style=""margin: 10px; line-height:20px; font-size:14px;""><span><br></span></p>
                    <p style=""margin: 10px; line-height:20px; font-size:14px;"">
                            <span style=""font-family:'Arial Normal', 'Arial';font-weight:400;""><b>{2}</b>{3}</span>
                    </p>
                    <p style=""margin: 10px; line-height:20px; font-size:14px;"">
                            <span style=""font-family:'Arial Normal', 'Arial';font-weight:400;"">{4}</span>
                    </p>
                    <p style=""margin: 10px; line-height:20px;""><span><br></span></p>
                    <p style=""margin: 10px; line-height:20px; font-size:14px;"">
                            <span style=""font-family:'Arial Normal', 'Arial';font-weight:400;"">{5}</span><br>
                            <span style=""font-family:'Arial Normal', 'Arial';font-weight:400;"">{6}</span>
                    </p>
                </div>
        ";

        /// <summary>
        /// Define const string of string table id
        /// Used to initialize StringTableXmlWrapper 
        /// </summary>
        private const string STRING_TABLE_ID = "TwoFactorAuth";

        /// <summary>
        /// The m_str secret token.
        /// </summary>
        private string m_strSecretToken;

        /// <summary>
        /// The m_str email address.
        /// </summary>
        private string m_strEmailAddress;

        /// <summary>
        /// Account name
        /// </summary>
        private string m_strAccount;

        /// <summary>
        /// language
        /// </summary>
        private string m_language;

        /// <summary>
        /// intall path
        /// </summary>
        private string m_strInstallPath;

        /// <summary>
        /// log for Log4Net
        /// </summary>
        private ILog m_log = LogManager.GetLogger(typeof(GoogleAuth));

        #region "Public Method"

        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleAuth" /> class.
        /// </summary>
        /// <param name="strSecretToken">The STR secret token.</param>
        /// <param name="strAccount">Account name</param>
        /// <param name="strMailAddress">The STR mail address.</param>
        public GoogleAuth(string strSecretToken, string strAccount, string strMailAddress)
        {
            // The secret is the key every PIN is generated from and checked against, so it must be
            // the same secret the user's authenticator app was enrolled with; each verify, setup
            // and mail method reads it.
            this.m_strSecretToken = strSecretToken;
            this.m_strEmailAddress = strMailAddress;
            this.m_strAccount = strAccount;

            // Configuration is read once here, so later calls can build the string table path
            // without reopening system settings; the wrapper is released with ClearResource as
            // soon as both values have been copied.
            SystemConfigurationXmlWrapper objXMLManager = new SystemConfigurationXmlWrapper(true);
            this.m_strInstallPath = objXMLManager.GetValueByParameterName("m_strTMS_InstallPath");
            this.m_language = objXMLManager.GetValueByParameterName("m_strTMS_Language");
            objXMLManager.ClearResource();
        }

        /// <summary>
        /// Verifies the access code.
        /// </summary>
        /// <param name="strAccessCode">The STR access code.</param>
        /// <returns>
        /// If access is verified, it will return TRUE, else it will return FALSE.
        /// </returns>
        public bool VerifyAccessCode(string strAccessCode)
        {
            // Passing no window takes the default -1 path in VerifyCode, so ordinary app-generated
            // codes are checked with the library's own tolerance and not the wider mail window.
            return VerifyCode(strAccessCode);
        }

        /// <summary>
        /// Verifies the emergency code.
        /// </summary>
        /// <param name="strEmergencyCode">The STR access code.</param>
        /// <returns>
        /// If emergency code is verified, it will return TRUE, else it will return FALSE.
        /// </returns>
        public bool VerifyEmergencyCode(string strEmergencyCode)
        {
            // the time window is 10 * 60 seconds after the token time window.
            return VerifyCode(strEmergencyCode, 10);
        }

        /// <summary>
        /// Verifies the confirmation code.
        /// </summary>
        /// <param name="strConfirmationCode">The STR confirmation code.</param>
        /// <returns>
        /// If confirmation code is verified, it will return TRUE, else it will return FALSE.
        /// </returns>
        public bool VerifyConfirmationCode(string strConfirmationCode)
        {
            // the time window is 10 * 60 seconds after the token time window.
            return VerifyCode(strConfirmationCode, 10);
        }

        /// <summary>
        /// Verify the code by using Google's 2FA library
        /// </summary>
        /// <param name="strAccessCode">The STR access code.</param>
        /// <param name="iTimeWindowInMins">Time Window In Mins</param>
        /// <returns>
        /// If code is verified, it will return TRUE, else it will return FALSE.
        /// </returns>
        private bool VerifyCode(string strAccessCode, int iTimeWindowInMins = -1)
        {
            bool bResult = false;

            TwoFactorAuthenticator tfa = new TwoFactorAuthenticator();
            // Only the sign of the argument matters. Any value of zero or more selects a fixed
            // ten-minute tolerance, and the default -1 falls through to the library overload that
            // takes no tolerance. Emergency and confirmation codes are the PIN that was current
            // when the mail was sent, so the wider window keeps a mailed code usable while the
            // user reads the mail.
            if (iTimeWindowInMins >= 0)
            {
                // This is an additional time window to verify the PIN code additional to Google Authenticator library
                // The 2FA emergency or confirmation code will expire 10 mins after token expired.
                bResult = tfa.ValidateTwoFactorPIN(this.m_strSecretToken, strAccessCode, TimeSpan.FromMinutes(10));
            }
            else
            {
                // The library result is returned unchanged; the code string is not checked or
                // trimmed here.
                bResult = tfa.ValidateTwoFactorPIN(this.m_strSecretToken, strAccessCode);
            }

            return bResult;
        }

        /// <summary>
        /// Generates the setup info.
        /// </summary>
        /// <param name="strSetupKey">The STR setup key.</param>
        /// <param name="strQRCodeImageBASE64">The STR Q R code image URL.</param>
        public void GenerateSetupInfo(ref string strSetupKey, ref string strQRCodeImageBASE64)
        {
            TwoFactorAuthenticator tfa = new TwoFactorAuthenticator();
            // The string table may come back null. The title below then falls back to the ID text
            // instead of failing, so setup still works without localized strings.
            StringTableXmlWrapper objManager = (StringTableXmlWrapper)XmlResourceManager.GetStringTableResource(Path.Combine(this.m_strInstallPath, "StringTable.xml"), this.m_language);

            // Both ref values are reset first, so a caller never sees the values it passed in,
            // even when the QR download later fails.
            strSetupKey = string.Empty;
            strQRCodeImageBASE64 = string.Empty;

            string strAccount = string.Empty;
            string strDomain = string.Empty;

            // Two fallbacks apply. With no string table, the raw ID string is the title; with a
            // table that has no entry for the ID, a fixed default title is used.
            string strTitle = objManager != null ? (objManager.GetDisplayNameByID("ID_2FA_APP_TITLE", "SLF_PRODUCT_TVCS", "TwoFactorUIString") ?? "Sample Admin Console") : "ID_2FA_APP_TITLE";

            string strAccountShown;

            if (this.m_strAccount.IndexOf("\\") >= 0)
            {
                string[] strAccounts = this.m_strAccount.Split('\\');

                if (strAccounts.Length == 2)
                {
                    strDomain = strAccounts[0];
                    strAccount = strAccounts[1];
                }
            }
            else
            {
                strAccount = this.m_strAccount;
            }

            // Masks all but the first three characters of the account name, so the enrolment label
            // does not show the full login. For example, 'corp\alice' becomes 'corp\ali******'. A
            // two-letter name 'bo' becomes 'bo******', because Math.Min keeps Substring within the
            // string length.
            strAccountShown = string.IsNullOrEmpty(strDomain) ? $"{strAccount.Substring(0, Math.Min(3, strAccount.Length))}******" : $"{strDomain}\\{strAccount.Substring(0, Math.Min(3, strAccount.Length))}******";

            // The masked label is URL-encoded because the library places it in the setup URI and
            // QR image URL; a domain label's backslash would otherwise go into the URL unencoded.
            SetupCode setupInfo = tfa.GenerateSetupCode(strTitle, HttpUtility.UrlEncode(strAccountShown), this.m_strSecretToken, 120, 120, true);

            // The manual entry key is set before the download, so the caller can still enrol by
            // typing the key when the QR image comes back empty.
            strSetupKey = setupInfo.ManualEntryKey;

            try
            {
                // The QR image is fetched over the network from the URL the library built. A
                // network error or an empty response leaves strQRCodeImageBASE64 empty instead of
                // throwing to the caller.
                using (var webClient = new WebClient())
                {
                    var imageBytes = webClient.DownloadData(setupInfo.QrCodeSetupImageUrl);

                    if ((imageBytes != null) && (imageBytes.Length != 0))
                    {
                        // Base64 lets the caller carry the image bytes as plain text.
                        strQRCodeImageBASE64 = Convert.ToBase64String(imageBytes);
                    }
                    else
                    {
                        strQRCodeImageBASE64 = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the URL and swallowed, so setup finishes with only
                // the manual key filled in.
                this.m_log.ErrorFormat("GenerateSetupInfo: Fail to download QR code image from '{0}'. Exception={1}", setupInfo.QrCodeSetupImageUrl, ex.ToString());
                strQRCodeImageBASE64 = string.Empty;
            }
        }

        /// <summary>
        /// Send the emergency code second factor mail
        /// </summary>
        /// <returns>
        /// If emergency code is sent, it will return TRUE, else it will return FALSE.
        /// </returns>
        public bool SendEmergencyCodeMail()
        {
            m_log.DebugFormat("SendEmergencyCodeMail: SendEmergencyCodeMail() >>>", Array.Empty<object>());
            m_log.DebugFormat("SendSetupInfoMail: Start to send 2FA emergency code mail to '{0}'", this.m_strEmailAddress);
            // Starts false, so every path that does not reach SendMail returns false.
            bool bResult = false;

            try
            {
                SMTPUitlity smtpUtility = new SMTPUitlity();
                StringTableXmlWrapper objManager = (StringTableXmlWrapper)XmlResourceManager.GetStringTableResource(Path.Combine(this.m_strInstallPath, "StringTable.xml"), this.m_language);

                // Mail is sent only when the string table loaded and the SMTP setting is enabled;
                // otherwise the method returns false without building a message or contacting a
                // mail server.
                if ((smtpUtility != null) && (objManager != null) && smtpUtility.IsSMTPSettingEnable())
                {
                    TwoFactorAuthenticator tfa = new TwoFactorAuthenticator();
                    // The time is taken next to the PIN, so the expiry written into the mail is
                    // ten minutes after the code was generated. That matches the tolerance
                    // VerifyEmergencyCode accepts.
                    DateTime currentDateTime = DateTime.Now;
                    // The emergency code is the current PIN for the shared secret, the same value
                    // an enrolled app would show right now; no separate code is generated or
                    // stored.
                    string strEmergencyCode = tfa.GetCurrentPIN(this.m_strSecretToken);
                    // The fallback format writes local time followed by a literal GMT and the UTC
                    // offset, such as '14:05:00 GMT+08:00' for the time part.
                    string strTimeFormat = objManager.GetDisplayNameByID("ID_2FA_EMERGENCY_MAIL_BODY_TIME_FORMAT_WITH_TIMEZONE", "SLF_PRODUCT_TVCS", "TwoFactorUIString") ?? "yyyy-MM-dd HH:mm:ss \"GMT\"zzz";
                    string strSubject = objManager.GetDisplayNameByID("ID_2FA_EMERGENCY_MAIL_TITLE", "SLF_PRODUCT_TVCS", "TwoFactorUIString") ?? string.Empty;
                    // string.Format first fills {0} to {6} with the seven localized paragraphs,
                    // and only then are the %...% tokens replaced. This order lets the localized
                    // text carry %date_time% and %account_name%, which the fixed template never
                    // contains. Any literal brace added to the template would have to be doubled
                    // for Format to accept it.
                    string strMailBody = string.Format(EMERGENCY_MAIL_BODY_TEMPLATE,
                                                            objManager.GetDisplayNameByID("ID_2FA_EMERGENCY_MAIL_BODY_1", "SLF_PRODUCT_TVCS", "TwoFactorUIString") ?? string.Empty,
                                                            objManager.GetDisplayNameByID("ID_2FA_EMERGENCY_MAIL_BODY_2", "SLF_PRODUCT_TVCS", "TwoFactorUIString") ?? string.Empty,
                                                            objManager.GetDisplayNameByID("ID_2FA_EMERGENCY_MAIL_BODY_3", "SLF_PRODUCT_TVCS", "TwoFactorUIString") ?? string.Empty,
                                                            objManager.GetDisplayNameByID("ID_2FA_EMERGENCY_MAIL_BODY_4", "SLF_PRODUCT_TVCS", "TwoFactorUIString") ?? string.Empty,
                                                            objManager.GetDisplayNameByID("ID_2FA_EMERGENCY_MAIL_BODY_5", "SLF_PRODUCT_TVCS", "TwoFactorUIString") ?? string.Empty,
                                                            objManager.GetDisplayNameByID("ID_2FA_EMERGENCY_MAIL_BODY_6", "SLF_PRODUCT_TVCS", "TwoFactorUIString") ?? string.Empty,
                                                            objManager.GetDisplayNameByID("ID_2FA_EMERGENCY_MAIL_BODY_7", "SLF_PRODUCT_TVCS", "TwoFactorUIString") ?? string.Empty)
                                                        .Replace("%date_time%", currentDateTime.AddMinutes(10).ToString(strTimeFormat))
                                                        .Replace("%Emergency_Code%", HttpUtility.HtmlEncode(strEmergencyCode))
                                                        .Replace("%account_name%", HttpUtility.HtmlEncode(this.m_strAccount));

                    // SendMail's result is returned as is; an exception thrown while sending is
                    // caught below and also turned into false.
                    bResult = smtpUtility.SendMail(this.m_strEmailAddress, strSubject, strMailBody, true);
                }
                else
                {
                    bResult = false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from loading the string table, formatting the body or sending are
                // logged and become false, so callers only need to check the return value.
                this.m_log.ErrorFormat("SendEmergencyCodeMail: Exception = {0}", ex.ToString());
                bResult = false;
            }

            m_log.DebugFormat("SendEmergencyCodeMail: SendEmergencyCodeMail() <<<", Array.Empty<object>());
            return bResult;
        }

        /// <summary>
        /// Send the confirmation code second factor mail
        /// </summary>
        /// <returns>
        /// If confirmation code is sent, it will return TRUE, else it will return FALSE.
        /// </returns>
        public bool SendConfirmCodeMail()
        {
            m_log.DebugFormat("SendConfirmCodeMail: SendConfirmCodeMail() >>>", Array.Empty<object>());
            m_log.DebugFormat("SendConfirmCodeMail: Start to send 2FA confirmation code mail to '{0}'", this.m_strEmailAddress);
            // Starts false, so a disabled SMTP setting, a missing string table or any exception
            // all end in a false result.
            bool bResult = false;

            try
            {
                SMTPUitlity smtpUtility = new SMTPUitlity();
                StringTableXmlWrapper objManager = (StringTableXmlWrapper)XmlResourceManager.GetStringTableResource(Path.Combine(this.m_strInstallPath, "StringTable.xml"), this.m_language);

                // Same gate as the emergency mail: nothing is built or sent unless the string
                // table loaded and SMTP is enabled.
                if ((smtpUtility != null) && (objManager != null) && smtpUtility.IsSMTPSettingEnable())
                {
                    TwoFactorAuthenticator tfa = new TwoFactorAuthenticator();
                    DateTime currentDateTime = DateTime.Now;
                    // The confirmation code is the same current PIN an enrolled app would show. It
                    // is checked later by VerifyConfirmationCode with the ten-minute tolerance.
                    string strConfirmationCode = tfa.GetCurrentPIN(this.m_strSecretToken);
                    // The format string comes from the string table first, so each language can
                    // choose its own date layout; the fallback matches the emergency mail's
                    // format.
                    string strTimeFormat = objManager.GetDisplayNameByID("ID_2FA_CONFIRMATION_MAIL_BODY_TIME_FORMAT_WITH_TIMEZONE", "SLF_PRODUCT_TVCS", "TwoFactorUIString") ?? "yyyy-MM-dd HH:mm:ss \"GMT\"zzz";
                    string strSubject = objManager.GetDisplayNameByID("ID_2FA_CONFIRMATION_MAIL_TITLE", "SLF_PRODUCT_TVCS", "TwoFactorUIString") ?? string.Empty;
                    // Uses the same two-step fill as the emergency mail: the seven positional
                    // paragraphs first, then the %Confirmation_Code%, %date_time% and
                    // %account_name% tokens. The code and account are HTML-encoded because they
                    // are inserted into HTML markup; for example, a '&' in an account name becomes
                    // '&amp;'.
                    string strMailBody = string.Format(CONFIRMATION_MAIL_BODY_TEMPLATE,
                                                            objManager.GetDisplayNameByID("ID_2FA_CONFIRMATION_MAIL_BODY_1", "SLF_PRODUCT_TVCS", "TwoFactorUIString") ?? string.Empty,
                                                            objManager.GetDisplayNameByID("ID_2FA_CONFIRMATION_MAIL_BODY_2", "SLF_PRODUCT_TVCS", "TwoFactorUIString") ?? string.Empty,
                                                            objManager.GetDisplayNameByID("ID_2FA_CONFIRMATION_MAIL_BODY_3", "SLF_PRODUCT_TVCS", "TwoFactorUIString") ?? string.Empty,
                                                            objManager.GetDisplayNameByID("ID_2FA_CONFIRMATION_MAIL_BODY_4", "SLF_PRODUCT_TVCS", "TwoFactorUIString") ?? string.Empty,
                                                            objManager.GetDisplayNameByID("ID_2FA_CONFIRMATION_MAIL_BODY_5", "SLF_PRODUCT_TVCS", "TwoFactorUIString") ?? string.Empty,
                                                            objManager.GetDisplayNameByID("ID_2FA_CONFIRMATION_MAIL_BODY_6", "SLF_PRODUCT_TVCS", "TwoFactorUIString") ?? string.Empty,
                                                            objManager.GetDisplayNameByID("ID_2FA_CONFIRMATION_MAIL_BODY_7", "SLF_PRODUCT_TVCS", "TwoFactorUIString") ?? string.Empty)
                                                        .Replace("%date_time%", currentDateTime.AddMinutes(10).ToString(strTimeFormat))
                                                        .Replace("%Confirmation_Code%", HttpUtility.HtmlEncode(strConfirmationCode))
                                                        .Replace("%account_name%", HttpUtility.HtmlEncode(this.m_strAccount));

                    // The mail goes to the address given to the constructor; an empty or invalid
                    // address only shows up through SendMail's result or an exception caught
                    // below.
                    bResult = smtpUtility.SendMail(this.m_strEmailAddress, strSubject, strMailBody, true);
                }
                else
                {
                    bResult = false;
                }
            }
            catch (Exception ex)
            {
                // Logging the full exception text keeps the cause while the caller receives only
                // false.
                this.m_log.ErrorFormat("SendConfirmCodeMail: Exception = {0}", ex.ToString());
                bResult = false;
            }

            m_log.DebugFormat("SendConfirmCodeMail: SendConfirmCodeMail() <<<", Array.Empty<object>());
            return bResult;
        }
        #endregion
    }
}
