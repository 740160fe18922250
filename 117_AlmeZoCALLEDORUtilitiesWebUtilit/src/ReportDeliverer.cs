/*
 * Gathers the output files of one or more report instances, works out who should receive them, and
 * mails them over SMTP, either as attachments (one zip or separate files) or, when they are too
 * large, as download links in the body. The first constructor prepares a regular delivery of one
 * instance and resolves its recipients at once through InitMailList. The second prepares a forward
 * of several instances, and the caller must call SetMailList or InitMailList before sending.
 * SetMailList fills the recipient maps from database group membership, an IPC user-info query and
 * extra addresses stored per group. SendMail then runs DoAttach (via GetFilePath, which fills
 * m_FileList and m_bHasCsv) before it builds the body, because the body text reads m_FileList.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;

using log4net;
using log4net.Config;

using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.CALLEDOR.Utilities.DB;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.Configuration;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;
using AlmeZo.CALLEDOR.Utilities.IPC;
using System.Net.Sockets;


namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    /// <summary>
    /// Holds the state of one delivery. SendMail deletes the zip it builds, GetFilePath only adds
    /// to m_FileList, and SetMailList does not clear m_RecpientList, so each object serves one
    /// send.
    /// </summary>
    public class ReportDeliverer
    {
        //rptList: RPT.InstanceID, RPT.Name, RPT.DateFrom, RPT.DateTo . RPT.Version
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(ReportDeliverer));
        
        /// <summary>
        /// Export directory of CM50 reports. The zip path and the new-format file paths are built
        /// by plain concatenation onto it, so it must end with a separator for those files to land
        /// inside it.
        /// </summary>
        String strRptFolder;
        /// <summary>
        /// Directory of reports whose version is not CM50; AddOldReports and IsNeedWordSplitTool
        /// look for files here by instance id.
        /// </summary>
        String strOldFolder;

        /// <summary>
        /// Reconfigures log4net from the configured file on every construction, before anything
        /// else is logged.
        /// </summary>
        private void InitLog4net()
        {
            XmlConfigurator.Configure(new FileInfo(ReportUtility.GetLoggerLocation()));
        }

        //if isattached = true then report content is stored in attacheFile else note is stored in mailContent
        int m_Format;
        /// <summary>
        /// When true, SendMail calls DoAttach. It also picks the body text for an instance missing
        /// from m_FileList: NoInstanceFound when attaching, NoAttachmentNeeded otherwise.
        /// </summary>
        bool m_isAttached;
        /// <summary>
        /// Period start used only in the regular body; a value of 1900-01-01 is shown as "all
        /// dates".
        /// </summary>
        DateTime m_From;
        /// <summary>
        /// Period end, formatted together with m_From.
        /// </summary>
        DateTime m_To;
        String m_ReportName;
        /// <summary>
        /// Zip name: "&lt;report name&gt;.zip" for a regular delivery, or
        /// "Reports_&lt;timestamp&gt;.zip" for a forward.
        /// </summary>
        String m_ZipFileName = String.Empty;
        /// <summary>
        /// Full zip path; DeleteZipFile removes it after every send attempt.
        /// </summary>
        String m_Zipfile;
        /// <summary>
        /// Ids of the users returned by the IPC user-info query, including users without a mail
        /// address; exposed through Recipients.
        /// </summary>
        List<String> m_RecpientList;
        /// <summary>
        /// Ids used in the SQL lookups. GetInstsString takes the first 36 characters of each, so
        /// each id must be at least that long.
        /// </summary>
        List<String> m_InstIDs;
        /// <summary>
        /// False for a regular delivery and true for a forward. It selects which subject default
        /// and which body builder SendMail uses.
        /// </summary>
        bool m_isForward;

        /// <summary>
        /// Filled only with users whose mail is non-empty; Dictionary.Add throws if an id is added
        /// twice.
        /// </summary>
        Dictionary<String, String> m_MailList;//key:alias, value:mailaddress
        //log email address which are added in the maillist to the notification setting.
        List<String> m_AddedEMails;
        /// <summary>
        /// Sender name placed in the forward body header; the regular constructor leaves it null.
        /// </summary>
        String m_Issuer;
        /// <summary>
        /// Empty until SendMail fails. It then holds "NOSMTP" or the sender's status text.
        /// </summary>
        String m_FailReason = String.Empty;

        /// <summary>
        /// GetFilePath fills it keyed by instance id. Each value is the text shown in the body: one
        /// file name, "main|sub" for old reports, or a "; "-separated list for HTML reports.
        /// </summary>
        Dictionary<String, String> m_FileList; //key: paths of report files; value : report file names displayed in the alert message.

        /// <summary>
        /// Connection string provider for the "db_CMConnectionString" entry, used by every query
        /// here.
        /// </summary>
        IConnectionString m_iConnStr;
        /// <summary>
        /// An empty subject makes SendMail fall back to the regular or forward default.
        /// </summary>
        String m_Subject;
        /// <summary>
        /// Optional text placed before the generated body lines; an empty value is skipped.
        /// </summary>
        String m_Body;
        /// <summary>
        /// Set by AddNewReports when a CSV or XML report is found. Once set, DoAttach and
        /// IsAbleToAttach treat the files as separate attachments even when zipping is configured.
        /// </summary>
        bool m_bHasCsv;

        /// <summary>
        /// Order matters here: folders must be known before m_Zipfile is built, and m_InstIDs,
        /// m_RecpientList and m_iConnStr must exist before InitMailList, which reads m_InstIDs[0]
        /// and queries the database and IPC. Any exception from those lookups escapes the
        /// constructor.
        /// </summary>
        public ReportDeliverer(ReportInstance instance )
        {
            //1. Init Log Service
            InitLog4net();

            //2. Init Storted Folder
            GetStortedFolder();

            //3 Init member
            m_ReportName = instance.Name;
            m_InstIDs = new List<string>();
            m_InstIDs.Add(instance.ID);
            m_isAttached = instance.IsAttached;
            m_From = instance.DateFrom;
            m_To = instance.DateTo;
            m_Format = (int)instance.Format;
            m_Subject = instance.NotifictionSubject;
            m_Body = instance.NotifictionBody;
            // For example, a report named "Weekly" gives "Weekly.zip" inside strRptFolder.
            m_ZipFileName = instance.Name + ".zip";
            m_Zipfile = strRptFolder + m_ZipFileName;
            m_RecpientList = new List<string>();
            m_iConnStr = new AlmeZo.CALLEDOR.Utilities.Web.WebConnectionStrings("db_CMConnectionString");
            m_FileList = new Dictionary<string, string>();
            // Resolves recipients immediately from the instance's stored "(G)group;user;" string.
            InitMailList(instance.Recipients);
            m_bHasCsv = false;
        }

        /// <summary>
        /// Builds a forward of several instances. Report name, dates and format are left unset, and
        /// both mail maps start empty, so nothing is addressed until SetMailList runs.
        /// </summary>
        public ReportDeliverer( List<String > instids, String sender, bool isattach, String mailSubject, String mailBody)
        {
            //1. Init Log Service
            InitLog4net();
            //2. Init Storted Folder
            GetStortedFolder();

            m_InstIDs = instids;
            m_Issuer = sender;
            m_isAttached = isattach;
            // The timestamp keeps names of forwards made at different times apart, using
            // FactoryResource.FileTimePattern.
            m_ZipFileName = String.Format("Reports_{0}.zip", DateTime.Now.ToString(FactoryResource.FileTimePattern));
            m_Zipfile = strRptFolder + m_ZipFileName;
            m_RecpientList = new List<string>();
            m_iConnStr = new AlmeZo.CALLEDOR.Utilities.Web.WebConnectionStrings("db_CMConnectionString");
            m_MailList = new Dictionary<string, string>();
            m_AddedEMails = new List<string>();
            // Routes SendMail to the forward subject and the GetForwardConent body.
            m_isForward = true;
            m_FileList = new Dictionary<string, string>();
            m_Subject = mailSubject;
            m_Body = mailBody;
        }

        // Check sub scope users was selected or not
        private String FilterUserList(String users, List<String> group_user_list)
        {
            // Appends each group member not already in the comma list, using exact, case-sensitive
            // matching. For example, users "u1,u2" with group members [u2,u3] gives "u1,u2,u3". An
            // empty users string gives ",u3", whose first entry is empty.
            String userList = users;
            string[] users_array = userList.Split(',');
            StringBuilder strBuilder = new StringBuilder();
            foreach (String sGroupUser in group_user_list)
            {
                bool bFound = false;
                foreach (String sUser in users_array)
                {
                    if (sUser == sGroupUser)
                    {
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                {
                    strBuilder.Append("," + sGroupUser);
                }
            }
            userList += strBuilder.ToString();
            return userList;
        }

        /// <summary>
        /// Parses the IPC XML reply. Every returned user id goes to m_RecpientList, and only users
        /// with an address go into m_MailList under their id.
        /// </summary>
        private void AddToMailList(String xmlResult)
        {
            //Parse XmlResult and AddToList(userID, email) into m_MailList
            UserInfoXmlWrapper wrapper = new UserInfoXmlWrapper();

            wrapper.LoadXml(xmlResult);
            Dictionary<String, UserInfoItem> userinfos = wrapper.GetAllUserInfo();

            foreach (UserInfoItem item in userinfos.Values)
            {
                m_RecpientList.Add(item.Id);
                if (item.Mail != null && item.Mail != String.Empty)
                {
                    m_MailList.Add(item.Id, item.Mail);
                }
            }
        }

        /// <summary>
        /// Replaces both mail maps. It then runs, in order: group membership query, merge with the
        /// explicit users, IPC user-info lookup, and the per-group extra addresses query. Groups
        /// are a comma list without the "(G)" prefix.
        /// </summary>
        public void SetMailList(String groups , String users )
        {
            m_MailList = new Dictionary<String, String>();
            m_AddedEMails = new List<string>();
            //1. Find the user belongs to m_Groups
            List<String> groupIds = new List<String>();
            String[] groupArray = groups.Split(',');
            StringBuilder groupParams = new StringBuilder();
            // Each group becomes parameter @groupN with the "(G)" prefix restored. For example,
            // "A,B" binds @group0="(G)A" and @group1="(G)B". A trailing empty entry, including the
            // whole of an empty string, is bound as "", so the IN list always has at least one
            // parameter.
            for (int i = 0; i < groupArray.Length; i++)
            {
                if (i == groupArray.Length - 1 && groupArray[i] == string.Empty)
                {
                    groupIds.Add(string.Empty);
                }
                else
                {
                    groupIds.Add("(G)" + groupArray[i]);
                }
                if (i > 0)
                {
                    groupParams.Append(", ");
                }
                groupParams.Append("@group" + i);
            }
            String strgroups = groupParams.ToString();
            string strSql = string.Format( "SELECT DISTINCT USER_ID FROM dbo.tb_GroupAndUserRelation WHERE GROUP_ID IN (@groups)");
            // Only the generated parameter names are put into the SQL text; the group values are
            // bound as parameters.
            strSql = strSql.Replace("@groups", strgroups );
            using (SqlConnection conn = new SqlConnection(m_iConnStr.GetConnectionString()))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    try
                    {
                        conn.Open();
                        
                        // Filter user list when sub scope of user was selected.
                        cmd.CommandText = strSql;
                        // These parameters stay on cmd, and the second query at the
                        // extra-addresses step reuses the same command, so both queries see the
                        // same @groupN values.
                        for (int i = 0; i < groupIds.Count; i++)
                        {
                            cmd.Parameters.AddWithValue("@group" + i, groupIds[i]);
                        }

                        String userList = String.Empty;
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            List<String> tmpuserlist = new List<String>();
                            while (reader.HasRows && reader.Read())
                            {
                                // USER_ID is read as a string; SELECT DISTINCT keeps the group
                                // member list free of repeats.
                                tmpuserlist.Add(reader.GetString(0));
                            }
                            reader.Close();

                            // The merged list is what the IPC query is asked about, so group
                            // members and explicitly chosen users are both resolved.
                            userList = FilterUserList(users, tmpuserlist);
                        }

                        //2. Use IPC to query the user's email and name
                        var iProcessesInfo = ProcessInfoTable.GetProcessInfoTable(
                            new Web.WebConnectionStrings("db_CMConnectionString")).ProcessesInfo;
                        // The IPC port is the one registered for the "ID_CMD_PROCESSOR" process in
                        // the process info table.
                        int port = iProcessesInfo["ID_CMD_PROCESSOR"].Port;
                        CALLEDORReportServerIPC ipc = new CALLEDORReportServerIPC();
                        m_logger.Info("[ReportDeliverer::SetMailList] Users=" + userList);
                        // Sends the comma-separated user ids and gets back the XML that
                        // AddToMailList parses.
                        String xmlResult = ipc.QueryUserInfo(port, userList);
                        m_logger.Info("[ReportDeliverer::SetMailList] xmlResult=" + xmlResult);
                        AddToMailList(xmlResult);
                        //3 Find the Additional recipients
                        strSql = "select Add_EMailAddress from dbo.tb_NtfUserGROUP where  GROUP_ID in (@groups) ";
                        strSql = strSql.Replace("@groups", strgroups);
                        cmd.CommandText = strSql;
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            const char splitter = ';';
                            String[] splitterArray = new String[1];
                            splitterArray[0] = splitter.ToString();
                            while (reader.HasRows && reader.Read())
                            {
                                if (!reader.IsDBNull(0))
                                {
                                    // Splits on ';' and drops empty pieces. For example,
                                    // "a@x;;b@x;" gives [a@x, b@x]. Entries are not trimmed, and
                                    // the Contains check is case-sensitive.
                                    String[] emailArray = reader.GetString(0).Split(splitterArray, StringSplitOptions.RemoveEmptyEntries);
                                    foreach (String email in emailArray)
                                    {
                                        if (!m_AddedEMails.Contains(email))
                                        {
                                            m_AddedEMails.Add(email);
                                        }
                                    }
                                }
                            }
                            reader.Close();
                        }
                    }
                    catch (SqlException ex)
                    {
                        m_logger.Error("Exception occurs when reading MailList data from DB", ex);
                        throw ex;
                    }
                    catch (SocketException ex)
                    {
                        m_logger.Error("Can't IPC to CmdProcessor to get UserInfo.", ex);
                        throw;
                    }
                    finally
                    {
                        // The using block would also close the connection; the explicit Close runs
                        // even when an exception is rethrown.
                        conn.Close();
                    }
                }
            }

        }

        /// <summary>
        /// Accumulates across SetMailList calls, because only the mail maps are reset there.
        /// </summary>
        public List<String > Recipients{
            get{return m_RecpientList;}
        }

        public String FailReason
        {
            get { return m_FailReason; }
        }
        
        /// <summary>
        /// Must run before any path is built from strRptFolder or strOldFolder.
        /// </summary>
        private void GetStortedFolder()
        {
            
            strRptFolder = ReportUtility.GetReportExportDirectory();
            strOldFolder = ReportUtility.GetReportOldExportDirectory(); 
        }

        /// <summary>
        /// Splits the stored recipient string on ';' and skips empty pieces. A piece containing
        /// "(G)" counts as a group and has its first three characters removed. For example,
        /// "(G)Sales;u1;(G)HR;u2;" gives groups "Sales,HR" and users "u1,u2".
        /// </summary>
        private void AnalysisMaillist(String input, ref String groups, ref String users)
        {
            groups = string.Empty;
            users = string.Empty;
            string [] arr = input.Split(';');
            String GroupHead = "(G)";
            StringBuilder grpList = new StringBuilder();
            StringBuilder usrList = new StringBuilder();
            for (int i = 0; i < arr.Length; i++)
            {
                if (arr[i] == string.Empty) continue;
                if (arr[i].Contains( GroupHead ))
                {
                    grpList.Append(arr[i].Substring(GroupHead.Length) + ",");
                }
                else
                {
                    usrList.Append(arr[i] + ",");
                }
            }

            groups = grpList.ToString().TrimEnd(',');
            users = usrList.ToString().TrimEnd(',');
        }

        /// <summary>
        /// Converts the stored "(G)group;user;" form into the comma lists that SetMailList expects,
        /// then resolves them.
        /// </summary>
        public void InitMailList(String mailList)
        {
            string users = string.Empty;
            string groups = string.Empty;
            String id = m_InstIDs[0];
            AnalysisMaillist(mailList, ref groups, ref users);
            SetMailList(groups, users);
        }

        /// <summary>
        /// An empty subject or body set here still falls back to the defaults in SendMail.
        /// </summary>
        public void SetMailContent( String subject ,String body)
        {
            m_Subject = subject;
            m_Body = body;
        }
        /// <summary>
        /// Returns false with FailReason "NOSMTP" when the SMTP server or port is not configured.
        /// Otherwise it attaches files first, so m_FileList is filled before the body is built,
        /// then adds recipients, subject and body, sends, and deletes the zip. A non-numeric port
        /// or zip flag makes Int32.Parse throw.
        /// </summary>
        public bool SendMail()
        {
            String smtpServer, smtpServerPort, adminEmailAddr;
            SystemConfigurationXmlWrapper sysConf = new SystemConfigurationXmlWrapper();
            sysConf.LoadFromFile("");


            smtpServer = sysConf.GetValueByParameterName( "m_strSMTPServerName");
            smtpServerPort = sysConf.GetValueByParameterName("m_strSMTPServerPort");
            adminEmailAddr = sysConf.GetValueByParameterName("m_strAdminEMailAddress");
            string maxZipReportAttachment = sysConf.GetValueByParameterName("m_iZipReportAttachment");
            if (smtpServer == string.Empty || smtpServerPort == string.Empty)
            {
                m_FailReason = "NOSMTP";
                return false;
            }

            SmtpSender sender = new SmtpSender(smtpServer, Int32.Parse(smtpServerPort));
            sender.Sender = new PostAddress(FactoryResource.MailSender_Alias, adminEmailAddr );
            bool bIsEsmtp = true ;
            // ESMTP is enabled only when the setting is exactly "1"; credentials are then read and
            // the password decrypted before use.
            bIsEsmtp = sysConf.GetValueByParameterName( "m_iSMTPEnable").CompareTo("1") == 0;
            m_logger.DebugFormat("Enable ESMTP = {0}", bIsEsmtp.ToString());
            if (bIsEsmtp)
            {
                sender.IsESMTPMode = true;
                sender.UserName = sysConf.GetValueByParameterName("m_strESMTPUserName");
                String infoPassword = sysConf.GetValueByParameterName("m_strESMTPPassword");
                uint uAuthenticate = sysConf.GetUInt32ByParameterName("m_iESMTPAuthentication");
                EncryptDecrypt enDecry = new EncryptDecrypt();
                sender.Password = enDecry.NewDecryptStr(infoPassword);
                m_logger.DebugFormat("User = %s, Authentication = %d", sender.UserName, uAuthenticate);
            }

            bool bCanAttach = true;
            string strAlertMsg = string.Empty;
            if (m_isAttached)
            {                
                // The zip flag comes from m_iZipReportAttachment; a value of 1 asks for a single
                // zip.
                bool bResult = DoAttach(ref sender, Int32.Parse(maxZipReportAttachment), ref bCanAttach, ref strAlertMsg);
                //Also add the Word exceeding maximum size alert message into the mail.
                strAlertMsg += GetLargeWordReportAlertMsg();
                m_logger.DebugFormat("SendMail: result={0}, bCanAttach={1}", bResult.ToString(), bCanAttach.ToString() );
                if (!bResult)
                {
                    sender.Body += FactoryResource.MailBody_AttachmentError;
                }
            }
            // Each resolved user is added with their id as the display alias.
            foreach (String id in m_MailList.Keys)
            {
                if (m_MailList[id] != String.Empty)
                {
                    sender.MailList.Add(new PostAddress( id, m_MailList[id]));
                }
            }
            // Extra group addresses are added with an empty alias.
            foreach (String mail in m_AddedEMails)
            {
                sender.MailList.Add(new PostAddress(String.Empty, mail));
            }

            if (!m_isForward)
            {
                if (m_Subject == String.Empty)
                {
                    sender.Subject = String.Format(FactoryResource.MailSubjec_Regular, m_ReportName);
                }
                else
                {
                    sender.Subject = m_Subject;
                }
                // Templates use placeholders: %tab% becomes a tab and %newline% splits lines. For
                // example, "A%newline%%tab%B" becomes the two lines "A" and "\tB", each ended by
                // AppendLine.
                String[] ss = GetMailConent().Replace("%tab%", "\t").Split(new string[] { "%newline%" }, StringSplitOptions.None);
                StringBuilder bodyContent = new StringBuilder();
                if (m_Body != String.Empty)
                {
                    bodyContent.AppendLine(m_Body);
                }
                for (int i = 0; i < ss.Length; i++)
                {
                    bodyContent.AppendLine(ss[i]);
                }
                // Set to false by DoAttach when the files exceed the size limit; the links replace
                // the attachments in the body.
                if (!bCanAttach)
                {
                    m_logger.DebugFormat("SendMail: Report total size is too large. Add alert message into mail message body. strAlterMsg=\n{0}", strAlertMsg);
                    bodyContent.Append(strAlertMsg);
                }
                sender.Body = bodyContent.ToString();
            }
            else
            {
                if (m_Subject == String.Empty)
                {
                    sender.Subject = FactoryResource.MailSubjec_Forward;
                }
                else
                {
                    sender.Subject = m_Subject;
                }
                // Same template handling as the regular branch, using the forward header and one
                // info block per instance.
                String[] ss = GetForwardConent().Replace("%tab%", "\t").Split(new string[] { "%newline%" }, StringSplitOptions.None);
                StringBuilder bodyContent = new StringBuilder();
                if (m_Body != String.Empty)
                {
                    bodyContent.AppendLine(m_Body);
                }
                for (int i = 0; i < ss.Length; i++)
                {
                    bodyContent.AppendLine(ss[i]);
                }
                if (!bCanAttach)
                {
                    m_logger.DebugFormat("SendMail: Report total size is too large. Add alert message into mail message body. strAlterMsg=\n{0}", strAlertMsg);
                    bodyContent.Append(strAlertMsg);
                }
                sender.Body = bodyContent.ToString();
            }
            m_logger.DebugFormat("SendMail: The mail message body=\n{0}", sender.Body);

            // The zip is deleted whether or not the send succeeded. Only the status "DONE" counts
            // as success; any other status becomes FailReason.
            sender.Send();
            DeleteZipFile();
            if (sender.Status == "DONE")
            {
                return true;
            }
            else
            {
                m_FailReason = sender.Status;
                return false;
            }
        }

        private String GetInstsString(List<SqlParameter> parameters)
        {
            StringBuilder strBuilder = new StringBuilder();
            for (int i = 0; i < m_InstIDs.Count; i++)
            {
                SqlParameter parameter = new SqlParameter("@inst" + i, SqlDbType.Char, 36);
                parameter.Value = m_InstIDs[i].Substring(0, 36);
                parameters.Add(parameter);
                strBuilder.Append("@inst" + i + " ,");
            }
            return strBuilder.ToString().TrimEnd(',');
        }

        /// <summary>
        /// Returns the rows whose instance id or report id matches one of m_InstIDs. Errors are
        /// logged and swallowed, so callers then get an empty table and simply see no rows.
        /// </summary>
        private DataTable GetReportProfileList()
        {
            DataTable dt = new DataTable();
            List<SqlParameter> instParameters = new List<SqlParameter>();
            string strIn = GetInstsString(instParameters);
            // The same parameter list appears twice in the SQL, so each id is checked against both
            // columns.
            string strSQL = string.Format(
                "Select RPT_InstanceID, RPT_OutputFormat, RPT_Status, RPT_Version, RPT_InstanceLocation, RPT_Name " +
                " From v_ReportInstance " +
                " Where RPT_InstanceID in ({0}) or RPT_ID in ({1})",
                strIn, strIn
                );
            try
            {
                using (SqlConnection oConnection = new SqlConnection(m_iConnStr.GetConnectionString()))
                {
                    oConnection.Open();
                    using (SqlCommand myCommand = new SqlCommand())
                    {
                        myCommand.CommandText = strSQL;
                        myCommand.Parameters.AddRange(instParameters.ToArray());
                        myCommand.Connection = oConnection;
                        using (SqlDataAdapter myAdapter = new SqlDataAdapter(myCommand))
                        {
                            myAdapter.Fill(dt);
                        }//myAdapter
                    }//myCommand
                }//oConnection
            }
            catch (SqlException ex)
            {
                m_logger.ErrorFormat("GetReportProfileList: SQL Exception={0}", ex.ToString());
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("GetReportProfileList: Exception={0}", ex.ToString());
            }
            return dt;
        }

        private String GetCMServerURL()
        {
            String strWebServer_HostName;
            String strProtocol;
            String strPort = "";
            SystemConfigurationXmlWrapper sysConf = new SystemConfigurationXmlWrapper();
            sysConf.LoadFromFile("");

            strWebServer_HostName = sysConf.GetValueByParameterName("m_strWebServer_HostName");
            strProtocol = sysConf.GetValueByParameterName("m_strProtocol");

            if (strProtocol == "https")
            {
                strPort = sysConf.GetValueByParameterName("m_uiWebServer_Https_Port");
            }
            else
            {
                strPort = sysConf.GetValueByParameterName("m_uiWebServer_Port");
            }

            return String.Format("{0}://{1}:{2}", strProtocol, strWebServer_HostName, strPort);
        }

        /// <summary>
        /// True if any non-CM50 Word report in the old folder is larger than
        /// m_strMaxDownloadReportKBSize kilobytes. For example, 5120 means more than 5,242,880
        /// bytes. A limit of 0, or one that cannot be parsed, turns the check off.
        /// </summary>
        private Boolean IsNeedWordSplitTool()
        {
            SystemConfigurationXmlWrapper sysConf = new SystemConfigurationXmlWrapper(true);
            Boolean bNeedWordSplitTool = false;
            long lngMaxDownloadReportKBSize = 0;
            if (!long.TryParse(sysConf.GetValueByParameterName("m_strMaxDownloadReportKBSize"), out lngMaxDownloadReportKBSize))
            {
                lngMaxDownloadReportKBSize = 0;
            }

            String strInstanceID, strReportFilePath;
            int iReportVersion, iOutputFormat;
            using (DataTable dtReportProfileList = GetReportProfileList())
            {
                foreach (DataRow dr in dtReportProfileList.Rows)
                {
                    iReportVersion = Int32.Parse(dr["RPT_Version"].ToString());
                    iOutputFormat = Int32.Parse(dr["RPT_OutputFormat"].ToString());
                    strInstanceID = dr["RPT_InstanceID"].ToString();
                    if ((iReportVersion != (Int32)TemplateVersion.CM50) &&
                        (iOutputFormat == (Int32)OldOutputFormat.DOC))
                    {
                        // Old Word reports are looked up as "<instance id>.docx" in strOldFolder;
                        // a missing file counts as not too large.
                        strReportFilePath = Path.Combine(strOldFolder, strInstanceID + ".docx");
                        m_logger.DebugFormat("IsNeedWordSplitTool: strReportFilePath = {0}", strReportFilePath);
                        FileInfo reportFileInfo = new FileInfo(strReportFilePath);
                        if (reportFileInfo.Exists)
                        {
                            m_logger.DebugFormat("IsNeedWordSplitTool: Word file = {0}, File size = {1}", reportFileInfo.FullName, reportFileInfo.Length);
                            if (lngMaxDownloadReportKBSize != 0 && reportFileInfo.Length > (lngMaxDownloadReportKBSize * 1024))
                            {
                                // The size of report file is larger than the max report size. Need to split the Word report and send its pages in the attachment list.
                                bNeedWordSplitTool = true;
                            }
                        }
                    }
                }
            }
            return bNeedWordSplitTool;
        }

        /// <summary>
        /// Compares the attachment size against m_strMaxSMTPReportKBSize kilobytes; 0 or an
        /// unparseable value means no limit. The size is the zip's length when zipping is in
        /// effect, otherwise the sum of the existing files. When over the limit it returns false
        /// and fills dictDownloadLinkList with a link for each complete instance.
        /// </summary>
        private Boolean IsAbleToAttach(int zipflag, Dictionary<String, String> dictFilelist, ref Dictionary<String, String> dictDownloadLinkList )
        {
            SystemConfigurationXmlWrapper sysConf = new SystemConfigurationXmlWrapper(true);
            Boolean bResult = true;            
            long lngAttachmentSize = 0;
            long lngMaxAttachmenSize = 0;

            using (DataTable dtReportProfileList = GetReportProfileList())
            {
                if (!long.TryParse(sysConf.GetValueByParameterName("m_strMaxSMTPReportKBSize"), out lngMaxAttachmenSize))
                {
                    lngMaxAttachmenSize = 0;
                }

                try
                {
                    // Must match the zip decision in DoAttach, so the size checked is that of what
                    // would actually be attached.
                    if (zipflag == 1 && (!m_bHasCsv))
                    {
                        FileInfo m_ZipFileInfo = new FileInfo(m_Zipfile);
                        // FileInfo.Length throws if the zip is missing. The catch below then
                        // returns true, so the zip is attached without a size check.
                        lngAttachmentSize = m_ZipFileInfo.Length;
                    }
                    else
                    {
                        foreach (String item in dictFilelist.Keys)
                        {
                            FileInfo reportFileInfo = new FileInfo(item);
                            if (reportFileInfo.Exists)
                            {
                                lngAttachmentSize += reportFileInfo.Length;
                            }
                        }
                    }

                    if (lngMaxAttachmenSize > 0 && lngAttachmentSize > (lngMaxAttachmenSize * 1024))
                    {
                        bResult = false;
                        if (dictDownloadLinkList == null)
                        {
                            dictDownloadLinkList = new Dictionary<String, String>();
                        }
                        foreach (DataRow dr in dtReportProfileList.Rows)
                        {
                            String strInstanceID, strInstanceLocation, strReportDownloadLink;
                            Int32 iReportVersion, iOutputFormat, iReportStatus;
                            String strFormat;
                            String strReportName = "";
                            iReportVersion = Int32.Parse(dr["RPT_Version"].ToString());
                            iOutputFormat = Int32.Parse(dr["RPT_OutputFormat"].ToString());
                            iReportStatus = Int32.Parse(dr["RPT_Status"].ToString());
                            strReportName = dr["RPT_Name"].ToString();

                            strInstanceID = String.Empty;
                            strInstanceLocation = string.Empty;
                            strReportDownloadLink = string.Empty;
                            strFormat = string.Empty;

                            m_logger.DebugFormat("IsAbleToAttach: iReportVersion={0}", iReportVersion);
                            m_logger.DebugFormat("IsAbleToAttach: iReportFormat={0}", iOutputFormat);
                            m_logger.DebugFormat("IsAbleToAttach: iReportStatus={0}", iReportStatus);
                            m_logger.DebugFormat("IsAbleToAttach: strReportName={0}", strReportName);

                            if (iReportStatus == (Int32)InstanceStatus.Complete)
                            {
                                if (iReportVersion != (Int32)TemplateVersion.CM50)
                                {
                                    // Non-CM50 rows name their format from OldOutputFormat and use
                                    // the instance id for both link fields.
                                    strFormat = ((OldOutputFormat)iOutputFormat).ToString();
                                    strInstanceID = dr["RPT_InstanceID"].ToString();
                                    strInstanceLocation = dr["RPT_InstanceID"].ToString();
                                }
                                else
                                {
                                    strFormat = ((OutputFormat)iOutputFormat).ToString();
                                    strInstanceID = dr["RPT_InstanceID"].ToString();
                                    strInstanceLocation = dr["RPT_InstanceLocation"].ToString();
                                    // Regular reports use their stored location without the file
                                    // extension as the link's InstID; a location without a '.' is
                                    // used as it is.
                                    if (strInstanceLocation.LastIndexOf(".") > -1)
                                        strInstanceLocation = strInstanceLocation.Substring(0, strInstanceLocation.LastIndexOf("."));
                                }

                                m_logger.DebugFormat("IsAbleToAttach: strInstID={0}", strInstanceLocation);
                                m_logger.DebugFormat("IsAbleToAttach: strFormat={0}", strFormat);
                                m_logger.DebugFormat("IsAbleToAttach: strLocation={0}", strInstanceID);

                                strReportDownloadLink = GetCMServerURL() + "/webapp/login.html?" +
                                    string.Format("InstID={0}&Format={1}&Location={2}", strInstanceLocation, strFormat, strInstanceID);
                                // Only spaces are changed, to '+'; other characters go into the
                                // URL as they are.
                                strReportDownloadLink = strReportDownloadLink.Replace(" ", "+");
                                m_logger.DebugFormat("IsAbleToAttach: strReportDownloadLink={0}", strReportDownloadLink);

                                // Report names are keys: of two reports with the same name, only
                                // the first one's link is kept.
                                if (!dictDownloadLinkList.ContainsKey(strReportName))
                                {
                                    dictDownloadLinkList.Add(strReportName, strReportDownloadLink);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure while checking falls back to attaching, so a delivery is not
                    // blocked by the size check itself.
                    m_logger.ErrorFormat("IsAbleToAttach: Exception={0}", e.ToString());
                    bResult = true;
                }

                return bResult;
            }
        }

        //Return the file list which must be added to the alert message when the size of the attachment is too large to add them all into the attachment.
        private Dictionary<string, string> GetFilePath()
        {
            // Returns a map from full path to the name shown in the attachment, and records each
            // complete instance's display text in m_FileList. Unlike GetReportProfileList, it
            // rethrows query errors after logging them.
            Dictionary<string, string> dictResultList = new Dictionary<String, String>(); 

            List<SqlParameter> instParameters = new List<SqlParameter>();
            string strIn = GetInstsString(instParameters);
            string strSQL = string.Format(
                "Select RPT_InstanceID, RPT_OutputFormat, RPT_Status, RPT_Version, RPT_InstanceLocation " +
                " From v_ReportInstance " +
                " Where RPT_InstanceID in ({0}) or RPT_ID in ({1})",
                strIn, strIn );
            using (SqlConnection oConnection = new SqlConnection(m_iConnStr.GetConnectionString()))
            {
                using (SqlCommand myCommand = oConnection.CreateCommand())
                {
                    myCommand.CommandText = strSQL;
                    myCommand.Parameters.AddRange(instParameters.ToArray());
                    myCommand.Connection = oConnection;
                    try
                    {
                        oConnection.Open();
                        //Not receives the dataset using data adapter because report file path passed between servers can not be received using Data Adapter.
                        using (SqlDataReader reader = myCommand.ExecuteReader())
                        {
                            while (reader.HasRows && reader.Read())
                            {
                                String id = reader.GetString(0);
                                Int32 iReportStatus = reader.GetInt32(2);
                                // Instances that are not complete are skipped entirely. Their id
                                // stays out of m_FileList, and the body falls back to the
                                // NoInstanceFound or NoAttachmentNeeded text.
                                if (iReportStatus == (Int32)InstanceStatus.Complete)//if finish add to file list
                                {
                                    //RPT.InstanceID, RPT.OutputFormat, RPT.Status
                                    String pathList = string.Empty;
                                    // CM50 reports keep their file under the stored instance
                                    // location (column 4) inside strRptFolder; other versions are
                                    // found by instance id in strOldFolder.
                                    if (reader.GetInt32(3) == (Int32)TemplateVersion.CM50)//store in different folder with different format
                                    {
                                        pathList = AddNewReports(id, reader.GetInt32(1), reader.GetString(4), ref dictResultList);
                                        m_logger.Debug(String.Format(" New report format : file Name = {0}", pathList));
                                    }
                                    else
                                    {
                                        pathList = AddOldReports(id, reader.GetInt32(1), ref dictResultList);
                                        m_logger.Debug(String.Format(" Old report format : file Name = {0}", pathList));
                                    }
                                    m_logger.Debug(String.Format(" id {0}, filename = {1}", id, pathList));
                                    // Only the first entry per instance id is kept.
                                    if (!this.m_FileList.ContainsKey(id))
                                    {
                                        m_FileList.Add(id, pathList);
                                    }
                                }
                            }
                            reader.Close();
                        }
                    }
                    catch (SqlException ex)
                    {
                        m_logger.Error("Exception occurs when collecting file paths", ex);
                        throw ex;
                    }
                    catch (Exception ex)
                    {
                        m_logger.Error("Exception occurs when collecting file paths", ex);
                        throw ex;
                    }
                    finally
                    {
                        oConnection.Close();
                    }
                }
            }

            return dictResultList;
        }

        /// <summary>
        /// Main file is strOldFolder + id + the extension for the format. An optional companion
        /// "&lt;id&gt;2.xlsx" is counted only if the main file exists. For example, id "X" as PDF
        /// with both files present returns "X.pdf|X2.xlsx". It returns an empty string when the
        /// main file is missing. An unlisted format leaves the path without any extension.
        /// </summary>
        private string AddOldReports(string instid, int format, ref Dictionary<String, String> filelist)
        {
            string fileName = string.Empty;

            string PartPath = strOldFolder + instid;
            m_logger.DebugFormat("__{0}__: {1}: filePathWithoutExtension = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, PartPath);

            string SecondaryFilePathWithoutExtension = PartPath + "2";
            m_logger.DebugFormat("__{0}__: {1}: secondaryFilePathWithoutExtension = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, SecondaryFilePathWithoutExtension);

            string pdfExtension = ".pdf";
            string wordExtension = ".docx";
            string xlsExtension = ".xlsx";
            string rtfExtension = ".rtf";
            string rptExtension = ".rpt";

            string mainFilename = PartPath;
            string mainFileShortname = instid;

            string subPathname = SecondaryFilePathWithoutExtension + xlsExtension;
            m_logger.DebugFormat("__{0}__: {1}: subFilePath = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, subPathname);
            string subFileShortname = instid + "2" + xlsExtension;
            m_logger.DebugFormat("__{0}__: {1}: subFileShortPath = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, subFileShortname);
            switch (format)
            {
                case (Int32)OldOutputFormat.PDF:
                    mainFilename += pdfExtension;
                    m_logger.DebugFormat("__{0}__: {1}: mainFilePath = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, mainFilename);
                    mainFileShortname += pdfExtension;
                    m_logger.DebugFormat("__{0}__: {1}: mainFileShortPath = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, mainFileShortname);
                    break;
                case (Int32)OldOutputFormat.RTF:
                    mainFilename += rtfExtension;
                    m_logger.DebugFormat("__{0}__: {1}: mainFilePath = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, mainFilename);
                    mainFileShortname += rtfExtension;
                    m_logger.DebugFormat("__{0}__: {1}: mainFileShortPath = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, mainFileShortname);
                    break;
                case (Int32)OldOutputFormat.RPT:
                    mainFilename += rptExtension;
                    m_logger.DebugFormat("__{0}__: {1}: mainFilePath = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, mainFilename);
                    mainFileShortname += rptExtension;
                    m_logger.DebugFormat("__{0}__: {1}: mainFileShortPath = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, mainFileShortname);
                    break;
                case (Int32)OldOutputFormat.DOC:
                    mainFilename += wordExtension;
                    m_logger.DebugFormat("__{0}__: {1}: mainFilePath = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, mainFilename);
                    mainFileShortname += wordExtension;
                    m_logger.DebugFormat("__{0}__: {1}: mainFileShortPath = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, mainFileShortname);
                    break;
                case (Int32)OldOutputFormat.XLS:
                    mainFilename += xlsExtension;
                    m_logger.DebugFormat("__{0}__: {1}: mainFilePath = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, mainFilename);
                    mainFileShortname += xlsExtension;
                    m_logger.DebugFormat("__{0}__: {1}: mainFileShortPath = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, mainFileShortname);
                    break;
                default:
                    break;
            }
            if (File.Exists(mainFilename))
            {
                if (File.Exists(subPathname))
                {
                    // Dictionary.Add throws if a path is already in the list; the exception
                    // reaches GetFilePath, which logs and rethrows it.
                    filelist.Add(mainFilename, mainFileShortname);
                    filelist.Add(subPathname, subFileShortname);
                    // The '|' separator is turned into " & " by GetReportInfoBodyByID.
                    fileName = mainFileShortname + "|" + subFileShortname; ;//Release notes
                }
                else
                {
                    filelist.Add(mainFilename, mainFileShortname);
                    fileName = mainFileShortname;
                }
            }
            return fileName;
        }

        //If the letter format is needed to modify, here is the place.
        private string AddNewReports(string instid, int format, string reportName, ref Dictionary<String, String> filelist)
        {
            // Single-file formats look for reportName (the stored instance location) directly in
            // strRptFolder. HTML reports are read from the folder strRptFolder + id and its direct
            // subfolders. The return value is the shown name, the "; "-joined HTML list, or an
            // empty string when nothing is found or the format is not handled.
            string folderPath = strRptFolder + instid;
            string shortPath = string.Empty;
            m_logger.Debug(string.Format("Sub Folder = {0}", folderPath));

            switch (format)
            {
                case (Int32)OutputFormat.ASFF:
                    if (File.Exists(strRptFolder + reportName))
                    {
                        shortPath = reportName;
                        m_logger.Debug(string.Format("short Path = {0}, report Name = {1}", shortPath, reportName));

                        filelist.Add(strRptFolder + shortPath, shortPath);

                        return shortPath;
                    }
                    break;
                case (Int32)OutputFormat.HTML:
                    if (Directory.Exists(folderPath))
                    {
                        StringBuilder builder = new StringBuilder();
                        
                        // Only the top level and one level of subfolders are read; deeper folders
                        // are not visited.
                        String[] filesList = Directory.GetFiles(folderPath);
                        for (int i = 0; i < filesList.Length; i++)
                        {
                            //Do not add xml file into the Attachment.
                            if (filesList[i].ToLower().EndsWith("xml"))
                            {
                                continue;
                            }
                            
                            // The attachment name keeps the instance folder, for example
                            // "X\page.htm", so files from different HTML reports stay apart.
                            shortPath = instid + "\\" + filesList[i].Substring(filesList[i].LastIndexOf('\\') + 1);
                            filelist.Add(filesList[i], shortPath);

                            builder.Append(filesList[i].Substring(filesList[i].LastIndexOf('\\') + 1) + "; ");
                        }

                        string[] subFolders = Directory.GetDirectories(folderPath);
                        foreach (String subFolder in subFolders)
                        {
                            filesList = Directory.GetFiles(subFolder);
                            for (int i = 0; i < filesList.Length; i++)
                            {
                                //Do not add xml file into the Attachment.
                                if (filesList[i].ToLower().EndsWith("xml"))
                                {
                                    continue;
                                }
                                
                                //Handle exceeding MAX file path limitation
                                shortPath = filesList[i].Substring(filesList[i].LastIndexOf(instid + "\\"));
                                filelist.Add(filesList[i], shortPath);

                                builder.Append(filesList[i].Substring(filesList[i].LastIndexOf('\\') + 1) + "; ");
                            }
                        }
                        
                        return builder.ToString();
                    }
                    break;
                case (Int32)OutputFormat.ASFF_SINGLE:
                    if (File.Exists(strRptFolder + reportName))
                    {
                        shortPath = reportName;
                        filelist.Add(strRptFolder + shortPath, shortPath);

                        return shortPath;
                    }
                    break;
                case (Int32)OutputFormat.DOCX:
                    if (File.Exists(strRptFolder + reportName))
                    {
                        shortPath = reportName;
                        filelist.Add(strRptFolder + shortPath, shortPath);

                        return shortPath;
                    }
                    break;
                case (Int32)OutputFormat.CSV:
                case (Int32)OutputFormat.CSVU:
                case (Int32)OutputFormat.XML:
                case (Int32)OutputFormat.XMLU:
                    if (File.Exists(strRptFolder + reportName))
                    {
                        //There is at lease one CSV report in the instance list.
                        m_bHasCsv = true;

                        shortPath = reportName;
                        m_logger.Debug(string.Format("short Path = {0}, report Name = {1}", shortPath, reportName));
                        filelist.Add(strRptFolder + shortPath, shortPath);

                        return shortPath;
                    }
                    break;
            }
            return string.Empty;
        }

        //Get the alert message to tell Administrator splitting the word report.
        private String GetLargeWordReportAlertMsg()
        {
            
            // Builds the localized Word-size notice only when IsNeedWordSplitTool finds an
            // oversized report; otherwise it returns an empty string. The message is looked up in
            // StringTable.xml for the install language, and the string id itself is used when no
            // table loads.
            String strAlertMsg = string.Empty;

            if (IsNeedWordSplitTool())
            {

                StringTableXmlWrapper smslangwrapper = (StringTableXmlWrapper)XmlResourceManager.GetStringTableResource(
                                Path.Combine(ReportUtility.GetInstallPath(), "StringTable.xml"), ReportUtility.GetInstallLanguage());
                //using to the string id in the strigntable.xml to get the message for the notification. 
                String strMessage = (smslangwrapper != null) ? smslangwrapper.GetDisplayNameByID("ID_EMAIL_FORWARD_LARGE_WORD_REPORT_MSG", "SLF_PRODUCT_TVCS", "UiString") : "ID_EMAIL_FORWARD_LARGE_WORD_REPORT_MSG";

                strAlertMsg = string.Format("\r\n-------------------------------------------------------------------------------------------------\r\n{0}", strMessage);
                //Get CM Webconsole URL from SystemConfiguration.xml.
                String strCM_WEconsole_URL = GetCMServerURL() + "/WebApp/index.html";
                // Fills the %CM_WEB_CONSOLE_URL% placeholder with the web console address built
                // from system configuration.
                strAlertMsg = strAlertMsg.Replace("%CM_WEB_CONSOLE_URL%", strCM_WEconsole_URL);
            }
            
            return strAlertMsg;
        }

        //Get the alert message to tell Administrator some of the attachments are put into the blocked list and let Administrator download them using the URL in the alert message.
        private String GetAttachmentAlertMsg(Dictionary<String, String> dictReportDownloadLink)
        {
            // Builds the localized notice listing each blocked report as "name: link" lines. The
            // list goes into %REPORT_DOWNLOAD_LINK_LIST%, and %NEWLINE% becomes CRLF. As at the
            // Word notice, the string id is the fallback text.
            String strAlertMsg = string.Empty;
            StringBuilder strReportLinkBuilder = new StringBuilder();
            
            StringTableXmlWrapper smslangwrapper = (StringTableXmlWrapper)XmlResourceManager.GetStringTableResource(
                Path.Combine(ReportUtility.GetInstallPath(), "StringTable.xml"), ReportUtility.GetInstallLanguage());
            //using to the string id in the strigntable.xml to get the message for the notification. 
            String strMessage = (smslangwrapper != null) ? smslangwrapper.GetDisplayNameByID("ID_EMAIL_FORWARD_LARGE_REPORT_MSG", "SLF_PRODUCT_TVCS", "UiString") : "ID_EMAIL_FORWARD_LARGE_REPORT_MSG";

            //Get message.
           
            strAlertMsg = string.Format("\r\n-------------------------------------------------------------------------------------------------\r\n{0}", strMessage);
            
            foreach (KeyValuePair<String, String> pair in dictReportDownloadLink)
            {
                // Each pair gives one line. For example, ("Weekly", link) gives "Weekly: link"
                // followed by CRLF.
                strReportLinkBuilder.Append(String.Format("{0}: {1}\r\n", pair.Key, pair.Value));
            }
            strAlertMsg = strAlertMsg.Replace("%REPORT_DOWNLOAD_LINK_LIST%", strReportLinkBuilder.ToString());
            strAlertMsg = strAlertMsg.Replace("%NEWLINE%","\r\n");
          
            m_logger.DebugFormat("GetAttachmentAlertMsg: strResult =\n{0}", strAlertMsg);
            return strAlertMsg;
        }

        /// <summary>
        /// Collects the files first, which also fills m_FileList and m_bHasCsv, then either zips
        /// them or attaches them one by one. If they are over the limit, it sets bCanAttach false
        /// and puts the link notice into strAlertMsg. It returns false when zipping fails or no
        /// files were found, which makes SendMail add the attachment-error text.
        /// </summary>
        private bool DoAttach( ref SmtpSender sender, int zipflag, ref bool bCanAttach, ref string strAlertMsg)
        {
            Dictionary<String, String> dictFileList = GetFilePath();
            Dictionary<String, String> dictDownloadLinkList = new Dictionary<String, String>();
            m_logger.DebugFormat("__{0}__: {1}: zipflag = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, zipflag.ToString());
            // Zipping applies only for zip flag 1 and no CSV or XML report among the files.
            if (zipflag == 1 && (!m_bHasCsv))
            {
                m_logger.DebugFormat("__{0}__: {1}: m_Zipfile = {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, m_Zipfile);

                ZipWrapper helper = new ZipWrapper( m_Zipfile);
                helper.FileList = dictFileList;
                // A failed zip returns false before any size check or attachment is made.
                if (helper.Eecute() )
                {
                    m_logger.DebugFormat("__{0}__: {1}: Compresses files successfully", this.GetType().Name, MethodBase.GetCurrentMethod().Name);
                    if (IsAbleToAttach(zipflag, dictFileList, ref dictDownloadLinkList))
                    {
                        sender.Attachments.Add(m_Zipfile);
                    }
                    else
                    {
                        bCanAttach = false;
                        strAlertMsg = GetAttachmentAlertMsg(dictDownloadLinkList);
                    }
                    return true;
                }
                
                return false;
            }

            System.Collections.Generic.Dictionary<String, String>.KeyCollection keyColl = dictFileList.Keys;

            if (IsAbleToAttach(zipflag, dictFileList, ref dictDownloadLinkList))
            {
                foreach (String s in keyColl)
                {
                    m_logger.DebugFormat("__{0}__: {1}: Attachments.Add({2})", this.GetType().Name, MethodBase.GetCurrentMethod().Name, s);
                    sender.Attachments.Add(s);
                }
            }
            else
            {
                bCanAttach = false;
                strAlertMsg = GetAttachmentAlertMsg(dictDownloadLinkList);
            }

            // Returns true even when the files were replaced by links, as long as at least one
            // file was found.
            if (keyColl.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Formats one info block from the name, the period and the file text in m_FileList. The
        /// 1900-01-01 start date means "all dates". ASFF and ASFF_SINGLE use the date-only pattern,
        /// and other versions use date and time.
        /// </summary>
        private String GetReportInfoBodyByID(string instID, string reportname, DateTime dFrom, DateTime dTo, TemplateVersion version)
        {
            string strReportFrom = string.Empty;
            string strReportList = string.Empty;
            if (dFrom == new DateTime(1900, 1, 1))
            {
                strReportFrom = FactoryResource.MailBody_PeriodAllDates;
            }
            else
            {
                if (version != TemplateVersion.ASFF && version != TemplateVersion.ASFF_SINGLE)
                {
                    strReportFrom = String.Format( FactoryResource.MailBody_PeriodSpecify, 
                                                   dFrom.ToString(FactoryResource.ReportDateTimePattern), 
                                                   dTo.ToString(FactoryResource.ReportDateTimePattern)); 
                }
                else
                {
                     strReportFrom = String.Format(FactoryResource.MailBody_PeriodSpecify, 
                                                   dFrom.ToString(FactoryResource.ReportDatePattern), 
                                                   dTo.ToString(FactoryResource.ReportDatePattern));
                }

            }
            if (m_FileList.ContainsKey(instID))
            {
                strReportList = m_FileList[instID];
            }
            else
            {
                if (m_isAttached)
                    strReportList = FactoryResource.MailBody_NoInstanceFound;
                else
                    strReportList = FactoryResource.MailBody_NoAttachmentNeeded;
            }
            // Old reports store "main|sub"; only the first two parts are joined with " & ". For
            // example, "X.pdf|X2.xlsx" becomes "X.pdf & X2.xlsx". Text without '|' is used whole.
            String[] sHtmlReport = strReportList.Split('|');
            if (sHtmlReport.Length > 1)
            {
                return String.Format(FactoryResource.MailBody_ReportInfo, reportname, strReportFrom, sHtmlReport[0] + " & " + sHtmlReport[1] );
            }
            return String.Format(FactoryResource.MailBody_ReportInfo, reportname, strReportFrom, strReportList);
        }

        /// <summary>
        /// Regular body: template text plus one block for the first instance, using the stored name
        /// and dates. CM50 is passed, so the period shows date and time.
        /// </summary>
        public String GetMailConent()
        {
            String strResult = string.Empty;
            strResult += FactoryResource.MailBody_Regular;
            strResult += GetReportInfoBodyByID(m_InstIDs[0], m_ReportName, m_From, m_To, TemplateVersion.CM50 );

            return strResult;
        }

        /// <summary>
        /// Forward body: a header with the instance count and issuer, then one block per id, with
        /// name, dates and version read from the database.
        /// </summary>
        public String GetForwardConent()
        {
            string strResult = string.Empty;
            strResult = String.Format(FactoryResource.MailBody_Forward, m_InstIDs.Count, m_Issuer);
            //get info by id

            InstanceWrapper instanceReader = new InstanceWrapper(m_iConnStr); 

            DateTime from, to;
            string name, id;
            TemplateVersion version = TemplateVersion.CM50;
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < m_InstIDs.Count; i++)
            {
                // An id with no matching row leaves the id and name empty and both dates at
                // DateTime.MinValue, while version keeps the previous iteration's value.
                GetInstanceInfo(m_InstIDs[i], out id, out name, out from, out to, ref version);
                builder.Append( GetReportInfoBodyByID(id, name, from, to,version ) );
            }

            return strResult + builder.ToString();
        }

        /// <summary>
        /// Matches by instance id or report id. When several rows match, each is read in turn and
        /// the values of the last row remain. A NULL date makes GetDateTime throw, which is
        /// rethrown here only if it is a SqlException.
        /// </summary>
        private void GetInstanceInfo(String id, out String rptid, out String name, out DateTime rptFrom, out DateTime rptTo, ref TemplateVersion version)
        {
            name = string.Empty;
            rptFrom = new DateTime();
            rptTo = new DateTime();
            rptid = string.Empty;
            string strSql = "SELECT RPT_InstanceID, RPT_Name, RPT_DateFROM, RPT_DateTo , RPT_Version  FROM v_ReportInstance  Where RPT_InstanceID=@ID or RPT_ID=@ID ";
            using (SqlConnection conn = new SqlConnection(m_iConnStr.GetConnectionString()))
            {
                using (SqlCommand cmd = conn.CreateCommand())
                {
                    try
                    {
                        conn.Open();
                        cmd.CommandText = strSql;
                        // Bound as Char(36), the same type GetInstsString uses for the id lookups.
                        cmd.Parameters.Add("@ID", SqlDbType.Char, 36).Value = id;
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.HasRows && reader.Read())
                            {
                                rptid = reader.GetString(0);
                                name = reader.GetString(1).Trim();
                                rptFrom = reader.GetDateTime(2);
                                rptTo = reader.GetDateTime(3);
                                version = (TemplateVersion)reader.GetInt32(4);
                            }
                            reader.Close();
                        }
                    }
                    catch (SqlException ex)
                    {
                        m_logger.Error("Exception occurs when gather instance information", ex);
                        throw ex;
                    }
                    finally
                    {
                        conn.Close();
                    }
                } // cmd
            } // conn
        }

        //Delete the Zip File.
        private void DeleteZipFile()
        { 
            // Removes the zip after sending; a missing file is not an error. Delete failures are
            // logged and rethrown, so SendMail throws instead of returning a result.
            try
            {
                if (m_Zipfile != string.Empty && File.Exists(m_Zipfile))
                {
                    File.Delete(m_Zipfile);
                }
            }
            catch (Exception ex)
            {
                m_logger.Error( "Exception occurs when deleting zip file",ex);
                throw ex;
            }
        }
    }
}
