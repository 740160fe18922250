/*
 * Collects approval notification entries and mails them as one HTML message to every address that
 * the approval e-mail query returns. Callers queue entries with Add and then call Send. Send picks
 * the subject and outer body template by the first entry's type. It formats each entry with its
 * own type's template from StringTable.xml in the configured language, joins the results with
 * horizontal rules, and fills the outer template with the web console URL taken from system
 * configuration.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.MDRProcessor.NET
{
    public class MDRNotifyUtil
    {
        private readonly ILog m_log = LogManager.GetLogger(typeof(MDRNotifyUtil));
        /// <summary>
        /// Entries queued by Add and read by Send, which builds one message section per entry in
        /// the order they were added.
        /// </summary>
        private readonly List<MDRNotifyData> mMsgList = new List<MDRNotifyData>();
        /// <summary>
        /// Used by Send both to check whether mail is enabled and to send one mail per recipient.
        /// </summary>
        private readonly SMTPUitlity m_smtpUtil;
        /// <summary>
        /// Supplied by the caller. Send returns -1 without mailing if it is null, and
        /// GetMDRRecipients takes one connection from it per call.
        /// </summary>
        private readonly IConnectionPool m_dbConnPool;
        /// <summary>
        /// Language name read once at construction and passed to StringTableXmlWrapper, so every
        /// template comes from that language's strings.
        /// </summary>
        private readonly string strCALLEDORLanguage;

        /// <summary>
        /// construct
        /// </summary>
        /// <param name="connPool"></param>
        public MDRNotifyUtil(IConnectionPool connPool)
        {
            m_smtpUtil = new SMTPUitlity();
            this.m_dbConnPool = connPool;

            // Configuration is read only here, so a later change to the language setting affects
            // only instances created after it.
            SystemConfigurationXmlWrapper sysConfig = new SystemConfigurationXmlWrapper(true);
            strCALLEDORLanguage = sysConfig.GetValueByParameterName("m_strTMS_Language");
            sysConfig.ClearResource();              
        }

        /// <summary>
        /// Append new message string
        /// </summary>
        /// <param name="msg_data"></param>
        /// <returns>Return 0 if success, otherwise failed.</returns>
        public int Add(MDRNotifyData msg_data)
        {
            m_log.DebugFormat("MDRNotifyUtil: Add() >>>");

            try
            {
                // A null entry is logged and rejected with -1; only non-null entries reach the
                // list.
                if (null != msg_data)
                {
                    this.mMsgList.Add(msg_data);

                    return 0;
                }
                else
                {
                    m_log.DebugFormat("MDRNotifyUtil: Add() msg_data is null");
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("MDRNotifyUtil: Append new message failed, Exception={0}", ex.ToString());
            }

            m_log.DebugFormat("MDRNotifyUtil: Add() <<<");

            // Reached on null input or on an exception, so callers see -1 in either case.
            return -1;
        }

        /// <summary>
        /// Create the content for notification mail 
        /// </summary>
        /// <returns>Return 0 if success</returns>
        public int Send()
        {
            // Stays -1 unless at least one recipient is sent the mail successfully.
            int result = -1;
            StringTableXmlWrapper stringTable = null;

            m_log.DebugFormat("MDRNotifyUtil: Send() >>>");

            try
            {
                string strMailSubject = string.Empty;
                string strTimeFormat = string.Empty;
                string strMsgTemplate = string.Empty;
                string strMailMsgTemplate = string.Empty;
                string strMailBodyTemplate = string.Empty;
                string strMailBody = string.Empty;
                string strServerMsgTemplate = string.Empty;
                string strMailMsg = string.Empty;
                List<string> vctMail = new List<string>();

                // Send returns -1 early, before loading any strings, when nothing is queued, when
                // mail is disabled or when there is no connection pool.
                if (0 >= mMsgList.Count)
                {
                    m_log.DebugFormat("MDRNotifyUtil: No message for creating mail body.");

                    return result;
                }

                if ((null == m_smtpUtil) || (false == m_smtpUtil.IsSMTPEnabled()))
                {
                    m_log.DebugFormat("MDRNotifyUtil: SMTP is not enabled.");

                    return result;
                }

                if (null == m_dbConnPool)
                {
                    m_log.DebugFormat("MDRNotifyUtil: m_dbConnPool is null.");

                    return result;
                }

                // Resolved before the string table loads. On a configuration error this is an
                // empty string, and the %CMSERVER% placeholder is then filled with nothing.
                string serverUrl = GetCMServerUrl();

                stringTable = new StringTableXmlWrapper(strCALLEDORLanguage);

                // StringTable.xml is read from the product install folder, not from the working
                // directory.
                string StringTablePath = Path.Combine(CommonRegistry.GetCalledorInstallPath() ,"StringTable.xml");
                stringTable.LoadFromFile(StringTablePath);

             
                if (null != stringTable)
                {
                    strTimeFormat = (null == stringTable) ? ("yyyy-MM-dd HH:mm:ss 'GMT'zzz") : (stringTable.GetDisplayNameByID("ID_MDR_APPROVAL_NOTIFY_MAIL_BODY_TIME_FORMAT_WITH_TIMEZONE", "SLF_PRODUCT_TVCS", "MDRUIString"));
                    strMsgTemplate = (null == stringTable) ? ("ID_MDR_APPROVAL_NOTIFY_MAIL_BODY_MSG") : (stringTable.GetDisplayNameByID("ID_MDR_APPROVAL_NOTIFY_MAIL_BODY_MSG", "SLF_PRODUCT_TVCS", "MDRUIString"));
                    strMailMsgTemplate = (null == stringTable) ? ("ID_MDR_AUTOAPPROVAL_NOTIFY_MAIL_BODY_MSG") : (stringTable.GetDisplayNameByID("ID_MDR_AUTOAPPROVAL_NOTIFY_MAIL_BODY_MSG", "SLF_PRODUCT_TVCS", "MDRUIString"));
                    // Used only for enAutoApprovalServer entries, which carry no expiration time
                    // or agent counts.
                    strServerMsgTemplate = stringTable.GetDisplayNameByID("ID_MDR_AUTOAPPROVAL_NOTIFY_MAIL_BODY_MSG_SERVER", "SLF_PRODUCT_TVCS", "MDRUIString");

                    // Subject and outer body follow the first queued entry's type only: enInit
                    // selects the approval texts and every other type selects the auto-approval
                    // texts, even when later entries have a different type.
                    if (APPROVAL_TYPE.enInit == mMsgList[0].type)
                    {
                        strMailSubject = (null == stringTable) ? ("ID_MDR_INIT_APPROVAL_NOTIFY_MAIL_TITLE") : (stringTable.GetDisplayNameByID("ID_MDR_APPROVAL_NOTIFY_MAIL_TITLE", "SLF_PRODUCT_TVCS", "MDRUIString"));
                        strMailBodyTemplate = (null == stringTable) ? ("ID_MDR_INIT_APPROVAL_NOTIFY_MAIL_BODY") : (stringTable.GetDisplayNameByID("ID_MDR_APPROVAL_NOTIFY_MAIL_BODY", "SLF_PRODUCT_TVCS", "MDRUIString"));
                    }
                    else
                    {
                        strMailSubject = (null == stringTable) ? ("ID_MDR_INIT_AUTOAPPROVAL_NOTIFY_MAIL_TITLE") : (stringTable.GetDisplayNameByID("ID_MDR_AUTOAPPROVAL_NOTIFY_MAIL_TITLE", "SLF_PRODUCT_TVCS", "MDRUIString"));
                        strMailBodyTemplate = (null == stringTable) ? ("ID_MDR_INIT_AUTOAPPROVAL_NOTIFY_MAIL_BODY") : (stringTable.GetDisplayNameByID("ID_MDR_AUTOAPPROVAL_NOTIFY_MAIL_BODY", "SLF_PRODUCT_TVCS", "MDRUIString"));
                    }

                    // Released as soon as the strings are read. Setting it to null keeps the
                    // finally block from clearing it a second time.
                    stringTable.ClearResource();
                    stringTable = null;
                }
                else
                {
                    m_log.ErrorFormat("MDRNotifyUtil: Send() stringTable is null!");

                    return result;
                }

                m_log.DebugFormat("MDRNotifyUtil: mMsgList count: {0}", mMsgList.Count);

                // Each entry is formatted on its own. An exception for one entry is logged and
                // that entry is left out, while the others still go into the mail.
                foreach (MDRNotifyData msg_data in mMsgList)
                {
                    try
                    {
                        strMailMsg = string.Empty;

                        // %BOLDSTART% and %BOLDEND% become HTML bold tags. The literal four
                        // characters \r\n stored in the string table (not a real line break)
                        // become <br>. The expiration time is written with the format string read
                        // from the table.
                        if (APPROVAL_TYPE.enInit == msg_data.type)
                        {
                            strMailMsg = (string.IsNullOrEmpty(strMsgTemplate)) ? (string.Empty) : (strMsgTemplate.Replace("%BOLDSTART%", "<b>").Replace("%BOLDEND%", "</b>").Replace("\\r\\n", "<br>")
                                .Replace("%TASKNAME%", msg_data.task_name).Replace("%COMMAND%", msg_data.command)
                                .Replace("%EXPIRATIONTIME%", msg_data.pendingexpirationtime.ToString(strTimeFormat)));
                        }
                        else if (msg_data.type == APPROVAL_TYPE.enAutoApprovalServer)
                        {
                            strMailMsg = strServerMsgTemplate.Replace("%BOLDSTART%", "<b>").Replace("%BOLDEND%", "</b>").Replace("\\r\\n", "<br>")
                                .Replace("%TASKNAME%", msg_data.task_name).Replace("%COMMAND%", msg_data.command);
                        }
                        else
                        {
                            //
                            // Task Name: %TASKNAME%
                            // Pending Expiration: %EXPIRATIONTIME%
                            // Pending Command: %COMMAND%
                            // TotalAgents/Dispatch target: %APPLICBLES%/%TOTALAGENTS%
                            //
                            strMailMsg = (string.IsNullOrEmpty(strMailMsgTemplate)) ? (string.Empty) : (strMailMsgTemplate.Replace("%BOLDSTART%", "<b>").Replace("%BOLDEND%", "</b>").Replace("\\r\\n", "<br>")
                                .Replace("%TASKNAME%", msg_data.task_name).Replace("%COMMAND%", msg_data.command)
                                .Replace("%EXPIRATIONTIME%", msg_data.pendingexpirationtime.ToString(strTimeFormat)).Replace("%APPLICBLES%", msg_data.applicables.ToString()).Replace("%TOTALAGENTS%", msg_data.total.ToString()));
                        }

                        // An entry whose template is empty yields an empty string and adds no
                        // section.
                        if (!string.IsNullOrEmpty(strMailMsg))
                        {
                            m_log.DebugFormat("MDRNotifyUtil: new message: {0}", msg_data.task_name);

                            vctMail.Add(string.Copy(strMailMsg));
                        }
                    }
                    catch (Exception ex)
                    {
                        m_log.ErrorFormat("MDRNotifyUtil: Fail to generate message (mail body) notification mail, Exception={0}", ex.ToString());
                    }
                }

                // Every section is preceded by a rule: two sections A and B give "<hr>A<hr>B", and
                // with no sections the result is just "<hr>".
                strMailMsg = "<hr>" + string.Join("<hr>", vctMail);

                // The body template gets the same \r\n-to-<br> replacement and receives the
                // console URL and the joined sections before it is wrapped in a minimal HTML
                // document.
                strMailBody = string.Format("<!DOCTYPE HTML PUBLIC\"-//IETF//DTD HTML//EN\"><html><body>{0}</body></html>",
                    strMailBodyTemplate.Replace("\\r\\n", "<br>")
                    .Replace("%CMSERVER%", serverUrl)
                    .Replace("%MSGBODY%", strMailMsg));

                m_log.DebugFormat("MDRNotifyUtil: Send MDR approval notification mail before send mail.");

                // The list that held the message sections is reused for recipient addresses. If no
                // addresses come back, no mail is sent and Send returns -1.
                vctMail = GetMDRRecipients();

                if (!string.IsNullOrEmpty(strMailBody))
                {
                    m_log.DebugFormat("Ready to send new mail, strMailSubject: {0}", strMailSubject);

                    //send notification mail
                    foreach (string strMdrMailReceiver in vctMail)
                    {
                        try
                        {
                            // Each recipient gets a separate mail with the same subject and HTML
                            // body. A failure for one address is logged and the loop goes on, and
                            // result becomes 0 as soon as any single send succeeds.
                            if (m_smtpUtil.SendMail(strMdrMailReceiver, strMailSubject, strMailBody, true))
                            {
                                m_log.DebugFormat("MDRNotifyUtil: Send MDR approval notification mail to '{0}' successfully.", strMdrMailReceiver);
                                result = 0;
                            }
                            else
                            {
                                m_log.ErrorFormat("MDRNotifyUtil: Fail to send MDR approval notification mail to '{0}'", strMdrMailReceiver);
                            }
                        }
                        catch (Exception ex)
                        {
                            m_log.ErrorFormat("MDRNotifyUtil: Fail to send MDR approval notification mail to '{0}'. Exception={1}", strMdrMailReceiver, ex.ToString());
                        }
                    }
                }
                else
                {
                    m_log.ErrorFormat("MDRNotifyUtil: Create message (mail body) failed.");
                }

                m_log.DebugFormat("MDRNotifyUtil: Send MDR approval notification mail after send mail.");
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("MDRNotifyUtil: Exception={0}", ex.ToString());
            }
            finally
            {
                // Reached with a loaded table only if an exception was thrown before the strings
                // were released, so its resources are still freed.
                if (null != stringTable)
                {
                    stringTable.ClearResource();
                    stringTable = null;
                }
            }

            m_log.DebugFormat("MDRNotifyUtil: Send() <<<");

            return result;
        }

        #region Private methods

        /// <summary>
        /// Runs the approval e-mail query and returns the MailAddress column of every row, in row
        /// order. On a database error it logs and returns whatever addresses were read before the
        /// error.
        /// </summary>
        private List<string> GetMDRRecipients()
        {
            List<string> mailto = new List<string>();

            m_log.DebugFormat("MDRNotifyUtil: GetMDRRecipients() >>>");

            try
            {
                string MailAddress = string.Empty;

                using (IAutoConn autoConn = m_dbConnPool.GetConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("dbo.sp_MDR_QueryAllApprovalEMail", autoConn.SqlConn))
                    {
                        //set command type
                        cmd.CommandType = CommandType.Text;
                        using (DataTable tb = new DataTable())
                        {
                            using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                            {
                                da.Fill(tb);
                                if (tb.Rows.Count > 0)
                                {
                                    foreach (DataRow row in tb.Rows)
                                    {
                                        MailAddress = row["MailAddress"].ToString();
                                        mailto.Add(MailAddress);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                m_log.ErrorFormat("GetCMServerName: SQL Exception={0}", sqlEx.ToString());
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("GetCMServerName: Exception={0}", ex.ToString());
            }

            m_log.DebugFormat("MDRNotifyUtil: GetMDRRecipients() <<<");

            return mailto;
        }

        private string GetCMServerUrl()
        {
            m_log.DebugFormat("MDRNotifyUtil: GetCMServerName() >>>");

            string result = string.Empty;

            try
            {
                SystemConfigurationXmlWrapper sysConfig = new SystemConfigurationXmlWrapper();
                sysConfig.LoadFromFile("");

                string proto = sysConfig.GetValueByParameterName("m_strProtocol");
                string host = sysConfig.GetValueByParameterName("m_strWebServer_HostName");
                uint port = 443;
                if (proto == "http")
                {
                    port = sysConfig.GetUInt32ByParameterName("m_uiWebServer_Port");
                }
                else
                {
                    port = sysConfig.GetUInt32ByParameterName("m_uiWebServer_Https_Port");
                }
                result = string.Format("{0}://{1}:{2}/WebApp/index.html", proto, host, port);

                sysConfig.ClearResource();
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("MDRNotifyUtil: Exception={0}", ex.ToString());
                result = string.Empty;
            }

            m_log.DebugFormat("MDRNotifyUtil: GetCMServerName() <<<");

            return result;
        }

        #endregion

    }
}
