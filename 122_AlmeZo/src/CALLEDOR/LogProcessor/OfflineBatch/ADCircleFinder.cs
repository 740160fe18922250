/*
 * Detects reporting loops among AD user accounts synced into the CALLEDOR database, where
 * following each account's manager DN leads back to an account already seen on that path.
 * FindCircles writes a start row and an end row in the AD sync journal around the run. Between
 * them it loads the nodes and walks each manager chain. When loops are found it logs the accounts
 * to tb_SystemEventLog and mails the Unexpected Event group, looking up mail addresses in AD for
 * directory users. A failed journal write or any exception leads to UpdateCmdTrackingAndADSetting,
 * and every database step uses the static pool set by SetConnectionPool.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.DirectoryServices;
using log4net;
using AlmeZo.CALLEDOR.Utilities;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using AlmeZo.CALLEDOR.Utilities.DB;
using System.Text;


namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    /// <summary>
    /// For detection mechanism of Reporting To / Managed By relation
    /// </summary>
    public class Node
    {
        public string name = string.Empty;
        /// <summary>
        /// Distinguished name of the account; FindManager and GetAllNodesInCircle match a node's
        /// dnManager against this value.
        /// </summary>
        public string dnMe = string.Empty;
        /// <summary>
        /// Empty when the row has no manager, because DBNull.ToString gives an empty string;
        /// FindCircles ends the chain at such a node.
        /// </summary>
        public string dnManager = string.Empty;
        /// <summary>
        /// Set by FindCircles the first time the node is dequeued; meeting it already set is what
        /// starts the loop check. Nodes are rebuilt from the database on each run, so the flag
        /// never carries over between runs.
        /// </summary>
        public bool isVisited = false;
    }

    public class UserAccount
    {
        public string name = string.Empty;
        public string mail = string.Empty;
        /// <summary>
        /// Category value from sp_GetMailsInGroup; "3" makes GetEmailForADUsers replace mail with
        /// the result of an AD lookup.
        /// </summary>
        public string category = string.Empty;
    }

    /// <summary>
    /// Find the AD Circle in the AD database
    /// </summary>
    public class ADCircleFinder
    {
        #region Private Members
        private static ILog m_log = LogManager.GetLogger(typeof(ADCircleFinder));
        /// <summary>
        /// Null until SetConnectionPool runs; until then every database call throws, which
        /// WriteToADSyncJournal catches, so FindCircles returns false.
        /// </summary>
        private static IConnectionPool m_dbConnPool = null;

        #endregion

        #region Public Methods
        /// <summary>
        /// Static and shared by all instances, so it must be called before any FindCircles call.
        /// </summary>
        public static void SetConnectionPool(TmConnectionPool connPool)
        {
            m_dbConnPool = connPool;
            m_log.Debug("[ADCircleFinder] Set connection pool");
        }

        /// <summary>
        /// Returns true only when both journal writes succeed and no exception escapes; finding
        /// loops and finding none both count as success. The event log and mail steps sit inside
        /// the try, so a failure there, such as a non-numeric SMTP port, lands in the catch and is
        /// journaled as failed.
        /// </summary>
        public bool FindCircles()
        {
            m_log.Debug("[ADCircleFinder] Start to find the Circles");

            try
            {
                // write into AD journal (start)
                bool result = WriteToADSyncJournal(0);
                // A failed start record skips detection entirely and flags the AD service setting
                // as failed.
                if (!result)
                {   // fail
                    UpdateCmdTrackingAndADSetting();
                    return false;
                }

                // two phase list method
                // ref: http://www.codeproject.com/Articles/14181/Cycle-detection-in-linked-lists

                // get all nodes
                List<Node> allNodes = GetNodesFromDB();
                // find the Circles
                List<Node> nodesInCircles = FindCircles(allNodes);

                // check if circles are found, if the nodesInCircle.Count != 0, circles are found
                if (nodesInCircles.Count > 0)
                {
                    m_log.WarnFormat("[ADCircleFinder] Number of accounts in the Circles: {0}", nodesInCircles.Count);

                    // combine all accounts into one string, will be used in event log and email content
                    string accountsInCircle = CombineAllAccounts(nodesInCircles);

                    // write CALLEDOR system event log
                    WriteToCalledorSystemEventLog(accountsInCircle);

                    // get all users in the Unexpected Event Group from calledor
                    List<UserAccount> users = GetUnexpectedEventGroupUsersFromDB();

                    // With no group members neither the AD lookup nor the mail is attempted,
                    // though the event log row has already been written.
                    if(users.Count > 0)
                    {
                        // get email for AD users
                        GetEmailForADUsers(ref users);

                        // send email
                        SendEmailToUsers(accountsInCircle, users);
                    }
                    else
                    {
                        m_log.WarnFormat("[ADCircleFinder] There is no account in the Unexpected Event Group");
                    }
                }
                else
                {
                    m_log.Warn("[ADCircleFinder] No Circle in the AD");
                }

                // write into AD journal (end)
                result = WriteToADSyncJournal(1);
                if (!result)
                {   // fail
                    UpdateCmdTrackingAndADSetting();
                    return false;
                }
            }
            catch (Exception e)
            {
                // The end record carries status -16 here instead of 16; its own result is ignored
                // because the method returns false either way.
                WriteToADSyncJournal(1, false);
                UpdateCmdTrackingAndADSetting();
                m_log.ErrorFormat("[ADCircleFinder] Exception occur, ex: {0}", e.ToString());
                return false;
            }

            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs sp_AD_UpdateCommandTracking and then sets FailType to '1' on the row with
        /// ServerType '1', both on one pooled connection. Errors are only logged, so callers still
        /// reach their own return.
        /// </summary>
        private void UpdateCmdTrackingAndADSetting()
        {
            m_log.Info("ADCircleFinder: Update command tracking");

            try
            {
                using (IAutoConn calledorAutoConn = m_dbConnPool.GetConnection())
                {
                    using (SqlCommand updateSPCmd = new SqlCommand("sp_AD_UpdateCommandTracking", calledorAutoConn.SqlConn))
                    {
                        updateSPCmd.CommandType = CommandType.StoredProcedure;
                        updateSPCmd.ExecuteNonQuery();
                    }

                    // Update tb_ADServiceSetting table
                    string updateQuery = "UPDATE tb_ADServiceSetting SET " +
                        "FailType = '1', " +
                        "LastUpdateTime = dbo.fn_GetCALLEDORLocalTime() " +
                        "WHERE ServerType = '1'";

                    using (SqlCommand updateCmd = new SqlCommand(updateQuery, calledorAutoConn.SqlConn))
                    {
                        updateCmd.CommandType = CommandType.Text;
                        updateCmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                m_log.Error("ADCircleFinder: Update command tracking !!\n" + e.ToString());
            }
        }

        /// <summary>
        /// Joins names with "; " in list order, e.g. nodes a, b, c give "a; b; c". Reads index 0
        /// without a check; FindCircles calls it only when the count is above zero.
        /// </summary>
        private string CombineAllAccounts(List<Node> CircleNodes)
        {
            string accountsInCircle = CircleNodes[0].name;

            for (int i = 1; i < CircleNodes.Count; i++)
            {
                accountsInCircle += "; " + CircleNodes[i].name;
            }

            return accountsInCircle;
        }

        /// <summary>
        /// Sends a single message addressed to all recipients. Only a trigger value of "0" stops
        /// sending; any other value, including empty, lets it go on. An empty server or port ends
        /// with an error log, while a port that is not a number makes int.Parse throw out of this
        /// method.
        /// </summary>
        private void SendEmailToUsers(string accountsInCircle, List<UserAccount> users)
        {
            // check trigger is on or off
            SystemConfigurationXmlWrapper sysWrapper = new SystemConfigurationXmlWrapper();
            sysWrapper.LoadFromFile(string.Empty);

            string trigger = sysWrapper.GetValueByParameterName("m_bADCircleMailSendingTrigger");
            if (trigger == "0")
            {
                m_log.Warn("[ADCircleFinder] The mail sending trigger is OFF, the mail will not be sent.");
                return;
            }

            m_log.Debug("[ADCircleFinder] Send mail to Unexpected Event Group");

            string smtpServer = sysWrapper.GetValueByParameterName("m_strSMTPServerName");
            string smtpServerPort = sysWrapper.GetValueByParameterName("m_strSMTPServerPort");
            string sender = sysWrapper.GetValueByParameterName("m_strAdminEMailAddress");

            m_log.DebugFormat("[ADCircleFinder] server: {0}, port: {1}, from: {2}", smtpServer, smtpServerPort, sender);

            if (smtpServer == string.Empty || smtpServerPort == string.Empty)
            {
                m_log.Error("[ADCircleFinder] SMTP Server is not set correctly");
                return;
            }

            // send email
            SmtpSender sender1 = new SmtpSender(smtpServer, int.Parse(smtpServerPort));
            sender1.Sender = new PostAddress(string.Empty, sender);

            foreach (UserAccount user in users)
            {
                m_log.DebugFormat("[ADCircleFinder] The mail will send to {0}", user.mail);

                // Users whose mail is empty, for example when the AD lookup found no account, are
                // left off the recipient list instead of stopping the send.
                if(false == string.IsNullOrEmpty(user.mail))
                    sender1.MailList.Add(new PostAddress(user.name, user.mail));
                else
                    m_log.WarnFormat("[ADCircleFinder] The mail address of user {0} is empty", user.name);
            }

            sender1.Subject = GetEmailSubject();
            sender1.Body = GetEmailContent(accountsInCircle);
            sender1.Send();

            // "DONE" is the only status treated as success; any other is logged as a failure and
            // not retried.
            if (sender1.Status == "DONE")
            {
                m_log.Debug("[ADCircleFinder] The mail is sent");
            }
            else
            {
                m_log.ErrorFormat("[ADCircleFinder] The mail sending failed, status: {0}", sender1.Status);
            }
        }

        /// <summary>
        /// Calls sp_GetMailsInGroup for the fixed group ID and copies Name, Mail and Category of
        /// each row. The DataTable is filled before the reader closes, so the list is complete on
        /// return; an empty group gives an empty list.
        /// </summary>
        private List<UserAccount> GetUnexpectedEventGroupUsersFromDB()
        {
            using (IAutoConn autoConn = m_dbConnPool.GetConnection())
            {
                using (SqlCommand cmd = new SqlCommand("sp_GetMailsInGroup", autoConn.SqlConn))
                {
                    // get all users' name and mail
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.Add("@GroupID", SqlDbType.VarChar, 38).Value = "(G)Unexpected_Event";

                    using (SqlDataReader sqlReader = cmd.ExecuteReader())
                    {
                        DataTable result = new DataTable();
                        result.Load(sqlReader);

                        // load result to list
                        List<UserAccount> users = new List<UserAccount>();
                        foreach (DataRow row in result.Rows)
                        {
                            UserAccount user = new UserAccount();
                            user.name = row["Name"].ToString();
                            user.mail = row["Mail"].ToString();
                            user.category = row["Category"].ToString();
                            users.Add(user);
                        }

                        return users;
                    }
                }
            }
        }

        /// <summary>
        /// Looks up only users with category "3". A lookup that throws is logged and leaves that
        /// user's mail as it came from the database, while a lookup that finds no account sets it
        /// to empty.
        /// </summary>
        private void GetEmailForADUsers(ref List<UserAccount> users)
        {
            // check if there is AD user
            for (int i = 0; i < users.Count; i++)
            {
                // Category "3" marks an AD user
                if (users[i].category == "3")
                {
                    try
                    {
                        m_log.WarnFormat("[ADCircleFinder] try to get mail for AD user {0}", users[i].name);
                        string userWithoutDomain = RemoveDomain(users[i].name);
                        users[i].mail = GetEmailFromAD(userWithoutDomain);
                    }
                    catch (Exception e)
                    {
                        m_log.ErrorFormat("[ADCircleFinder] Exception occur, ex: {0}", e.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Searches from the default search root of a DirectorySearcher for an account whose
        /// sAMAccountName equals the escaped name and returns its first mail value. A match without
        /// a mail value makes the indexer throw, which GetEmailForADUsers catches; no match returns
        /// an empty string.
        /// </summary>
        private string GetEmailFromAD(string account)
        {
            using (DirectorySearcher searcher = new DirectorySearcher())
            using (DirectoryEntry entry = new DirectoryEntry(searcher.SearchRoot.Path))
            {
                searcher.Filter = String.Format("(sAMAccountName={0})", EscapeLdapFilterValue(account));
                searcher.PropertiesToLoad.Add("mail");

                SearchResult result = searcher.FindOne();

                if (result != null)
                    return result.Properties["mail"][0].ToString();

                m_log.WarnFormat("[ADCircleFinder] Unable to get mail of {0} from the AD", account);
            }

            return string.Empty;
        }

        /// <summary>
        /// Replaces backslash, asterisk, both parentheses and NUL with a backslash and their
        /// two-digit hex code, so they are matched literally rather than read as filter syntax; for
        /// example "a(b)" becomes "a\28b\29". Null or empty input is returned unchanged.
        /// </summary>
        private string EscapeLdapFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            StringBuilder escaped = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(ch); break;
                }
            }

            return escaped.ToString();
        }

        private string RemoveDomain(string account)
        {
            return account.Substring(account.IndexOf('\\') + 1);
        }

        /// <summary>
        /// Prefixes the account list with a fixed sentence and cuts the message to its first 1024
        /// characters before inserting, so a long loop list is stored incomplete. The row gets the
        /// database's local time and two zero columns.
        /// </summary>
        private void WriteToCalledorSystemEventLog(string accountsInCircle)
        {
            m_log.Debug("[ADCircleFinder] Write to tb_SystemEventLog");

            string msg = string.Format("AD Circle is found, accounts in Circle: {0}", accountsInCircle);

            if (msg.Length > 1024)
            {
                m_log.Warn("[ADCircleFinder] The accounts in circle is too long, it will be truncated before inserting to database");
                msg = msg.Substring(0, 1024);
            }

            using (IAutoConn autoConn = m_dbConnPool.GetConnection())
            {
                using (SqlCommand insertCmd = new SqlCommand("INSERT INTO tb_SystemEventLog VALUES(dbo.fn_GetCALLEDORLocalTime(), 0, 0, @msg)", autoConn.SqlConn))
                {
                    insertCmd.Parameters.Add(new SqlParameter("@msg", msg));
                    insertCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Reads the language from the system configuration, then looks up the subject in
        /// StringTable.xml for that language; both wrappers are cleared after use.
        /// </summary>
        private string GetEmailSubject()
        {
            SystemConfigurationXmlWrapper settingsWrapper = new SystemConfigurationXmlWrapper(true);
            string language = settingsWrapper.GetValueByParameterName("m_strTMS_Language");
            settingsWrapper.ClearResource();

            StringTableXmlWrapper xmlWrapper = new StringTableXmlWrapper(language); 
            xmlWrapper.LoadFromFile("StringTable.xml");

            string subject = xmlWrapper.GetDisplayNameByID(
                        "ADCircle_Email_Subject", "SLF_PRODUCT_TVCS", "ADCircleRelationDetection");

            xmlWrapper.ClearResource();

            return subject;
        }

        /// <summary>
        /// Builds the body as part1, a blank line, part2, a line break, the account list, a blank
        /// line and part3, with every part read from StringTable.xml in the configured language.
        /// </summary>
        private string GetEmailContent(string accountsInCircle)
        {
            SystemConfigurationXmlWrapper settingsWrapper = new SystemConfigurationXmlWrapper(true);
            string language = settingsWrapper.GetValueByParameterName("m_strTMS_Language");
            settingsWrapper.ClearResource();

            StringTableXmlWrapper xmlWrapper = new StringTableXmlWrapper(language); 
            xmlWrapper.LoadFromFile("StringTable.xml");

            string part1 = xmlWrapper.GetDisplayNameByID(
                "ADCircle_Email_Content_Part1", "SLF_PRODUCT_TVCS", "ADCircleRelationDetection");
            string part2 = xmlWrapper.GetDisplayNameByID(
                "ADCircle_Email_Content_Part2", "SLF_PRODUCT_TVCS", "ADCircleRelationDetection");
            string part3 = xmlWrapper.GetDisplayNameByID(
                "ADCircle_Email_Content_Part3", "SLF_PRODUCT_TVCS", "ADCircleRelationDetection");

            StringBuilder emailContent = new StringBuilder(part1);

            emailContent.Append("\n\n");
            emailContent.Append(part2);
            emailContent.Append("\n");
            emailContent.Append(accountsInCircle);
            emailContent.Append("\n\n");
            emailContent.Append(part3);

            xmlWrapper.ClearResource();

            return emailContent.ToString();
        }

        /// <summary>
        /// Loads only accounts whose ManagerGUID in v_AD_User equals the fixed value in the filter,
        /// joined by object GUID to v_AD_AllUserTmp for their account name, DN and manager DN.
        /// </summary>
        private List<Node> GetNodesFromDB()
        {
            using (IAutoConn autoConn = m_dbConnPool.GetConnection())
            {
                using (SqlCommand cmd = new SqlCommand(
                    "SELECT tmp.SAMAccountName,\r\n\t                                      " +
                          "tmp.DN,\r\n\t                                      " +
                          "tmp.ManagerDN\r\n                                   " +
                          "FROM v_AD_AllUserTmp AS tmp\r\n                                   " +
                          "INNER JOIN v_AD_User AS alluser ON tmp.ObjGuid = alluser.[GUID]\r\n                                   " +
                          "WHERE alluser.ManagerGUID = 'AAAAAAAA-CCCC-0000-0000-000000000000'", autoConn.SqlConn))
                {
                    SqlDataReader sqlReader = cmd.ExecuteReader();
                    DataTable results = new DataTable();
                    results.Load(sqlReader);

                    List<Node> allNodes = new List<Node>();

                    foreach (DataRow row in results.Rows)
                    {
                        Node node = new Node();
                        node.name = row["SAMAccountName"].ToString();
                        node.dnMe = row["DN"].ToString();
                        node.dnManager = row["ManagerDN"].ToString();
                        allNodes.Add(node);
                    }

                    sqlReader.Close();

                    return allNodes;
                }
            }
        }

        /// <summary>
        /// Starts from each unvisited node and follows its manager chain, marking nodes as it goes.
        /// Each dequeue adds at most one node, so the queue never holds more than one. Example: A
        /// reports to B, B to C and C to B. From A the walk marks A, B and C and then meets B
        /// again, and the loop check returns C and B. A only leads into the loop and is not
        /// reported.
        /// </summary>
        private List<Node> FindCircles(List<Node> nodes)
        {
            Queue<Node> queue = new Queue<Node>();
            List<Node> nodesInCircle = new List<Node>();

            for (int i = 0; i < nodes.Count; i++)
            {
                // Only non-visited nodes are allowed to be enqueued
                if (false == nodes[i].isVisited)
                {
                    queue.Enqueue(nodes[i]);

                    // Phase 1: find the start nodes of Circles
                    while (queue.Count != 0)
                    {
                        Node curNode = queue.Dequeue();

                        // A node seen twice means the walk has either closed a loop or joined a
                        // chain explored earlier; GetAllNodesInCircle tells the two apart.
                        if (true == curNode.isVisited)
                        {
                            // Phase 2: find all nodes in Circles
                            List<Node> foundNodes = GetAllNodesInCircle(curNode, nodes, nodesInCircle);

                            // These nodes found are in Circles
                            if (null != foundNodes && foundNodes.Count > 0)
                            {
                                nodesInCircle.AddRange(foundNodes);
                            }
                        }
                        else 
                        {
                            // mark as visited
                            curNode.isVisited = true;

                            // go next
                            if (curNode.dnManager != string.Empty)
                            {
                                Node mgrNode = FindManager(curNode.dnManager, nodes);

                                // if Manager account is not maintained by CALLEDOR AD sync, just leave it !!
                                if (null != mgrNode)
                                {
                                    queue.Enqueue(mgrNode);
                                }
                            }
                        }
                    }
                }
            }

            return nodesInCircle;
        }

        /// <summary>
        /// Linear search returning the first node whose own DN equals the given manager DN, or null
        /// with a warning when none does.
        /// </summary>
        private Node FindManager(string dnMgr, List<Node> nodes)
        {
            foreach (Node curNode in nodes)
            {
                if (curNode.dnMe == dnMgr)
                {
                    return curNode;
                }
            }

            m_log.WarnFormat("ADCircleFinder: DN :[{0}] does not exist !!\n", dnMgr);

            return null;
        }

        /// <summary>
        /// Follows manager DNs from startNode until it comes back to it, collecting each node
        /// reached, so the result ends with startNode itself. Returns null if a node on the way is
        /// already in foundNodes, which keeps a loop from being reported twice and drops walks that
        /// only lead into a recorded loop. Also returns null if the chain reaches a DN with no
        /// matching node. Like FindManager it takes the first matching node, so both follow the
        /// same path.
        /// </summary>
        private List<Node> GetAllNodesInCircle(Node startNode, List<Node> allNodes, List<Node> foundNodes)
        {
            List<Node> found = new List<Node>();

            Node currNode = startNode;

            do
            {
                // the start node of Circle has been added
                if (foundNodes.Exists(delegate(Node curNode) 
                    { if (curNode.dnMe == currNode.dnMe) return true; return false; }))
                {
                    return null;
                }

                // add to found list and continue traversal
                bool advanced = false;
                foreach (Node node in allNodes)
                {
                    // If no node matches the manager DN, the chain ends and there is no Circle
                    // through the start node.
                    if (currNode.dnManager == node.dnMe)
                    {
                        found.Add(node);
                        currNode = node;
                        advanced = true;
                        break;
                    }
                }

                if (!advanced)
                {
                    return null;
                }

            } while (startNode != currNode);    // find all nodes of Circle

            return found;
        }

        /// <summary>
        /// Appends a journal row marked "&gt;&gt;" when iMsgType is 0 and "&lt;&lt;" for any other
        /// value, then sets m_AdUserSyncState to the same status: 16 on success or -16 on failure.
        /// The two writes use separate connections, so the journal row stays if the state update
        /// fails. Any exception yields false.
        /// </summary>
        private bool WriteToADSyncJournal(int iMsgType, bool isSuccess = true)
        {
            m_log.Info("ADCircleFinder: Write into journal");

            try
            {
                int iStatus = isSuccess ? 16 : -16;

                using (IAutoConn autoConn1 = m_dbConnPool.GetConnection())
                {
                    string sendQuery = string.Empty;
                    if (0 == iMsgType)
                    {
                        sendQuery = "INSERT INTO tb_AD_UserSyncJournal VALUES (dbo.fn_GetCALLEDORLocalTime(), "
                                    + "@status, '>> Find AD Circle')";
                    }
                    else
                    {
                        sendQuery = "INSERT INTO tb_AD_UserSyncJournal VALUES (dbo.fn_GetCALLEDORLocalTime(), "
                                    + "@status, '<< Find AD Circle')";
                    }

                    using (SqlCommand insertCmd = new SqlCommand(sendQuery, autoConn1.SqlConn))
                    {
                        insertCmd.Parameters.Add(new SqlParameter("@status", iStatus));
                        insertCmd.ExecuteNonQuery();
                    }
                }

                using (IAutoConn autoConn2 = m_dbConnPool.GetConnection())
                {
                    using (SqlCommand updateCmd = new SqlCommand("UPDATE tb_SystemConfiguration SET Value = @STATUS WHERE Name='m_AdUserSyncState'", autoConn2.SqlConn))
                    {
                        updateCmd.CommandType = CommandType.Text;
                        updateCmd.Parameters.Add(new SqlParameter("@STATUS", iStatus));
                        updateCmd.ExecuteNonQuery();
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                m_log.Error("ADCircleFinder: Write into journal failed !!\n" + e.ToString());
                return false;
            }
        }
        #endregion
    }
}
