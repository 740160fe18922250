/*
 * Loads SMTP settings, plus optional ESMTP login settings, from the system configuration XML once
 * at construction, then sends single mails through System.Net.Mail using them. GetSMTPSettings
 * builds an SMTPConfigEntity, the constructor keeps it in m_smtpCfg, and SendMail and both enabled
 * checks read that field. The settings count as enabled only when the server name, a positive
 * integer port and the sender address are all present. SendMail turns on SSL for ports 587 and
 * 465, and retries once without SSL when that attempt fails and no credentials were set. Send
 * failures are logged and returned as false rather than thrown.
 */
using System;
using System.Net.Mail;
using System.Net;
using System.Text;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities
{
    #region public class SMTPUitlity

    /// <summary>
    /// A util class to send Emails via SMTP.
    /// </summary>
    public class SMTPUitlity
    {
        /// <summary>
        /// Set once by the constructor and never reloaded, so configuration changes made later are
        /// not seen by this instance. It is null if loading threw.
        /// </summary>
        private SMTPConfigEntity m_smtpCfg;

        private readonly log4net.ILog m_log = log4net.LogManager.GetLogger(typeof(SMTPUitlity));

        /// <summary>
        /// Constructor.
        /// </summary>
        public SMTPUitlity()
        {
            // Every other member depends on this call having run, because they all read m_smtpCfg.
            m_smtpCfg = GetSMTPSettings();
        }

        /// <summary>
        /// Get SMTP configuration.
        /// </summary>
        public SMTPConfigEntity GetSMTPSettings()
        {
            m_log.DebugFormat("GetSMTPSettings: GetSMTPSettings() >>>");

            SMTPConfigEntity smtpCfg = null;

            try
            {
                smtpCfg = new SMTPConfigEntity();

                var systemCfgWrapper = new SystemConfigurationXmlWrapper(true);
                var enDecrypt = new EncryptDecrypt();

                // Get SMTP setting.
                string strServerName = systemCfgWrapper.GetValueByParameterName("m_strSMTPServerName");
                string strServerPort = systemCfgWrapper.GetValueByParameterName("m_strSMTPServerPort");
                string strEMailAddress = systemCfgWrapper.GetValueByParameterName("m_strAdminEMailAddress");

                // Get ESMTP setting
                string strEnableFlag = systemCfgWrapper.GetValueByParameterName("m_iSMTPEnable");
                string strUserName = systemCfgWrapper.GetValueByParameterName("m_strESMTPUserName");
                string strPassword = systemCfgWrapper.GetValueByParameterName("m_strESMTPPassword");

                systemCfgWrapper.ClearResource();

                // Save setting.
                int iPort = 25;
                // The checks short-circuit, so the port is parsed only after the name and port
                // strings are known to be non-empty. For example, a server name with port "587"
                // and an admin address gives IsEnabled = true and Port = 587.
                if (!string.IsNullOrEmpty(strServerName)
                    && !string.IsNullOrEmpty(strServerPort)
                    && Int32.TryParse(strServerPort, out iPort)
                    && iPort > 0
                    && !string.IsNullOrEmpty(strEMailAddress))
                {
                    smtpCfg.IsEnabled = true;
                    smtpCfg.ServerAddr = strServerName;
                    smtpCfg.Port = iPort;
                    smtpCfg.SenderMailAddress = strEMailAddress;

                    // ESMTP setting
                    var esmtpCfg = new ESMTPConfigEntity();
                    // Only the exact string "1" enables ESMTP; values such as "true" or "01" leave
                    // it off. The password is stored after passing through NewDecryptStr, so the
                    // entity holds the decrypted value.
                    if (!string.IsNullOrEmpty(strEnableFlag) && strEnableFlag == "1")
                    {
                        esmtpCfg.IsEnabled = true;
                        esmtpCfg.UserName = strUserName;
                        esmtpCfg.Password = enDecrypt.NewDecryptStr(strPassword);
                    }
                    else
                    {
                        esmtpCfg.IsEnabled = false;
                    }
                    smtpCfg.ESMTP = esmtpCfg;
                }
                else
                {
                    // In this branch the ESMTP property is never assigned and stays null. SendMail
                    // returns before reading it whenever IsEnabled is false.
                    smtpCfg.IsEnabled = false;
                }
            }
            catch (Exception excp)
            {
                m_log.ErrorFormat("GetSMTPSettings: Exception={0}", excp.ToString());
                // Callers get null here, not a disabled entity. Both enabled checks treat null as
                // disabled.
                smtpCfg = null;
            }

            m_log.DebugFormat("GetSMTPSettings: GetSMTPSettings() <<<");
            return smtpCfg;
        }

        /// <summary>
        /// Learn whether the SMTP function is configured in CALLEDOR.
        /// </summary>
        /// <returns>True if SMTP is enabled.</returns>
        public bool IsSMTPEnabled()
        {
            bool bRtn = false;

            if (null == m_smtpCfg)
            {
                m_log.ErrorFormat("SendMail: m_smtpCfg is null");
                return bRtn;
            }

            // Same result as IsSMTPSettingEnable, but this method also logs an error when no
            // configuration was loaded.
            return m_smtpCfg.IsEnabled;
        }

        /// <summary>
        /// Send Mail via SMTP.
        /// </summary>
        /// <param name="strRecipientMailAddr">Recipient Mail addr.</param>
        /// <param name="strMailTitle">Title of the Mail body.</param>
        /// <param name="strMailBody">Mail body.</param>
        /// <param name="bIsHtmlMail">True if the mail body is HTML.</param>
        /// <returns>True if the mail is sent successfully.</returns>
        public bool SendMail(string strRecipientMailAddr, string strMailTitle, string strMailBody, bool bIsHtmlMail)
        {
            m_log.DebugFormat("SendMail: SendMail() >>>");
            m_log.DebugFormat("SendMail: Recipient mail={0}, IsHtmlMail={1}",
                    strRecipientMailAddr, bIsHtmlMail.ToString());

            bool bRtn = false;

            try
            {
                // If m_smtpCfg is null, this access throws NullReferenceException. The outer catch
                // then logs it and the method returns false.
                if (!m_smtpCfg.IsEnabled)
                {
                    m_log.ErrorFormat("SendMail: SMTP confiuration is not available to send mail. " +
                                        "ServerAddr: {0}, Port: {1}, ServerAddr: {2}",
                                        m_smtpCfg.ServerAddr, m_smtpCfg.Port, m_smtpCfg.ServerAddr);
                    return bRtn;
                }

                using (var smtpClient = new SmtpClient(m_smtpCfg.ServerAddr, m_smtpCfg.Port))
                {
                    // An empty or malformed sender or recipient address makes the MailMessage
                    // constructor throw. The outer catch turns that into false.
                    using (var mailMsg = new MailMessage(m_smtpCfg.SenderMailAddress, strRecipientMailAddr))
                    {
                        mailMsg.Subject = strMailTitle;
                        mailMsg.Body = strMailBody;
                        mailMsg.BodyEncoding = Encoding.UTF8;

                        if (bIsHtmlMail)
                        {
                            mailMsg.IsBodyHtml = true;
                        }

                        // ESMTP is turned on.
                        if (m_smtpCfg.ESMTP.IsEnabled
                            && !String.IsNullOrEmpty(m_smtpCfg.ESMTP.UserName)
                            && !String.IsNullOrEmpty(m_smtpCfg.ESMTP.Password))
                        {
                            smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                            smtpClient.UseDefaultCredentials = false;
                            smtpClient.Credentials = new NetworkCredential(m_smtpCfg.ESMTP.UserName, m_smtpCfg.ESMTP.Password);
                        }

                        // Any other port, such as 25, is tried without SSL only.
                        if (m_smtpCfg.Port == 587 || m_smtpCfg.Port == 465)
                        {
                            smtpClient.EnableSsl = true;
                        }

                        try
                        {
                            smtpClient.Send(mailMsg);
                            bRtn = true;
                        }
                        catch (Exception excp)
                        {
                            // The fallback is allowed only for an unauthenticated SSL attempt. For
                            // example, port 587 with no ESMTP login logs a warning and falls
                            // through to the plain retry. A failure on port 25, or with
                            // credentials set, is rethrown to the outer catch.
                            if (smtpClient.EnableSsl && smtpClient.Credentials == null)
                            {
                                m_log.WarnFormat("SendMail: Fail to send mail to '{0}' through SSL. Retry with non-SSL. Exception={1}",
                                    strRecipientMailAddr, excp.ToString());
                            }
                            else
                            {
                                throw excp;
                            }
                        }

                        // Some SMTP servers will not response to the SSL socket. But we don't known which SMTP servers are "special".
                        // We don't know the server is "special" or not.
                        // Fortunately, they can work under non-SSL mode. We fallback to non-SSL mode to send the email when no credentials are set.
                        if (!bRtn)
                        {
                            smtpClient.EnableSsl = false;
                            smtpClient.Send(mailMsg);
                            bRtn = true;
                        }
                    }
                }
            }
            catch (Exception excp)
            {
                m_log.ErrorFormat("SendMail: Fail to send mail to '{0}'. Exception={1}",
                    strRecipientMailAddr, excp.ToString());
                bRtn = false;
            }

            m_log.DebugFormat("SendMail: SendMail() <<<");
            return bRtn;
        }

        /// <summary>
        /// Check SMTP is configured or not.
        /// </summary>
        public bool IsSMTPSettingEnable()
        {
            // Same result as IsSMTPEnabled, but without logging.
            return null != m_smtpCfg && m_smtpCfg.IsEnabled;
        }
    }
    #endregion

    #region public class SMTPConfigEntity

    /// <summary>
    /// Holds the loaded SMTP settings. When IsEnabled is false, only that flag is meaningful and
    /// ESMTP is null.
    /// </summary>
    public class SMTPConfigEntity
    {
        public bool IsEnabled { get; set; }

        public string ServerAddr { get; set; }

        public int Port { get; set; }

        public string SenderMailAddress { get; set; }

        public ESMTPConfigEntity ESMTP { get; set; }
    }
    #endregion

    #region public class ESMTPConfigEntity

    /// <summary>
    /// Holds the SMTP login settings. UserName and Password are filled only when IsEnabled is true,
    /// and Password holds the already-decrypted value used to build the NetworkCredential.
    /// </summary>
    public class ESMTPConfigEntity
    {
        public bool IsEnabled { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
    #endregion
}
