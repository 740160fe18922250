/*
 * Serves the contact-group web API from SQL Server. It lists groups, builds the detail view of one
 * group, and creates, updates and deletes groups, keeping their user links and notification links
 * consistent. Every database call opens a fresh SqlConnection using the static connection string
 * that the constructor loads, so an instance must be constructed first. Reading a group's detail
 * first rebuilds tb_UserAddressBook from the current users under a process-wide lock and purges
 * user relation rows that no longer match. ListContactGroups, GetGroupDetail, DeleteGroups and
 * UpdateGroupInfo turn failures into result metadata, while most helpers log and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIContactGroupsUtility.DataModels;
using log4net;
using System.Reflection;
using AlmeZo.CALLEDOR.Utilities.Web;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIContactGroupsUtility
{
    public class ContactGroupsDatabaseUtility
    {

        /// <summary>
        /// Timeout in seconds, set as CommandTimeout on every SqlCommand in this class.
        /// </summary>
        const int SQL_TIMEOUT = 30;

        //Retrieve db connection string from web.config
        private static WebConnectionStrings m_webConnStr = null;
        /// <summary>
        /// Shared by all instances. It is set by the first constructor call that finds it empty,
        /// and every database method reads it.
        /// </summary>
        private static string m_strConn;

        // Serialises the address-book rebuild and the cleanups that depend on it.
        private static readonly object m_addressBookSync = new object();

        private static readonly ILog m_log = LogManager.GetLogger(typeof(ContactGroupsDatabaseUtility));
        /// <summary>
        /// Loads the connection string only while the static field is null or empty, so later
        /// instances reuse the loaded value. If the lookup yields an empty string, the next
        /// construction tries again.
        /// </summary>
        public ContactGroupsDatabaseUtility()
        {
            if (string.IsNullOrEmpty(m_strConn))
            {
                // Load db connection string
                m_webConnStr = new WebConnectionStrings("db_CMConnectionString");
                m_strConn = m_webConnStr.GetConnectionString();
            }
        }


        #region Get Contact Groups

        /// <summary>
        /// Returns one row per group id in ascending order. An empty table means no groups exist,
        /// and null means the query failed before the table was created.
        /// </summary>
        public DataTable DB_ListContactGroups()
        {
            m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__: Enter {0} >>>", MethodBase.GetCurrentMethod().Name);
            DataTable tempTable = null;
            try
            {
                using (SqlConnection conn = new SqlConnection(m_strConn))
                {
                    using (SqlCommand cmd = new SqlCommand("SELECT GROUP_ID FROM tb_NtfUserGROUP ORDER BY GROUP_ID;", conn))
                    {
                        using (SqlDataAdapter adp = new SqlDataAdapter(cmd))
                        {

                            cmd.CommandType = CommandType.Text;
                            cmd.CommandTimeout = SQL_TIMEOUT;

                            // Open precedes the DataTable creation, so a connection failure leaves
                            // tempTable null, while a failure inside Fill returns the table as far
                            // as it got.
                            conn.Open();
                            tempTable = new DataTable();
                            adp.Fill(tempTable);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // The exception is swallowed and only logged at debug level, so callers see a
                // failure only through the null or short result.
                m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__: {0} : {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
            m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__: Leave {0} <<<", MethodBase.GetCurrentMethod().Name);
            return tempTable;
        }

        /// <summary>
        /// Get the list of contact groups.
        /// </summary>
        /// <returns>The groups with the result code.</returns>
        public ContactGroupsList ListContactGroups()
        {
            m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__: Enter {0} >>>", MethodBase.GetCurrentMethod().Name);
            ContactGroupsList ret = new ContactGroupsList();
            ListOfGroup groupList = new ListOfGroup();
            groupList.groups = new List<Group>();
            try
            {
                // Both a null table and a table with zero rows fall into the first branch and
                // yield DBError with Data left unset, so "no groups" is reported the same way as a
                // failed query.
                DataTable groupTable = DB_ListContactGroups();
                if (groupTable == null || groupTable.Rows.Count == 0)
                {
                    m_log.Debug("__WebAPIContactGroupsDatabaseUtility__: No Record");
                    ret.Meta = ContactGroupsReturnCodeUtility.CreateMeta(ContactGroupsGenericError.DBError);
                }
                else if (groupTable != null && groupTable.Rows.Count >= 1)
                {
                    foreach (DataRow dr in groupTable.Rows)
                    {
                        Group group = new Group();
                        // GROUP_ID is copied as stored, including any prefix the other methods add
                        // when writing it.
                        group.id = dr["GROUP_ID"].ToString();
                        // Every listed group is reported as deletable, with no per-group check.
                        group.isDeletable = "1";
                        groupList.groups.Add(group);
                    }
                    ret.Data = groupList;
                    ret.Meta = ContactGroupsReturnCodeUtility.CreateMeta(ContactGroupsGenericError.Success);
                }
            }
            catch (Exception ex)
            {
                // Only reached for failures outside DB_ListContactGroups, such as in the metadata
                // or row handling, because that method catches its own exceptions.
                ret.Meta = ContactGroupsReturnCodeUtility.CreateMeta(ContactGroupsGenericError.SystemInternalException);
                m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__: {0} : {1} >>>", MethodBase.GetCurrentMethod().Name, ex.ToString());
            }
            m_log.DebugFormat("__RestfulServiceUtility__: Leave {0} <<< ", MethodBase.GetCurrentMethod().Name);
            return ret;
        }

        /// <summary>
        /// In order to maintain consistency between the database and the UI,
        /// we should delete from database the unused user records.For example,
        /// the user's account has been removed from Manage>Account menu,
        /// and sync_latest_account has been finished.
        /// </summary>
        private void RemoveUsersForSyncLatestAccount()
        {
            m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__:Enter {0}", MethodBase.GetCurrentMethod().Name);

            // Called only from GetGroupDetail inside the address-book lock, as the first step of
            // the rebuild; the table is refilled by GetAvailableUsers right after.
            using (SqlConnection conn = new SqlConnection(m_strConn ))
            {
                using (SqlCommand query = new SqlCommand("DELETE FROM tb_UserAddressBook;", conn))
                {
                    query.CommandType = CommandType.Text;
                    query.CommandTimeout = SQL_TIMEOUT;

                    conn.Open();

                    // The delete of every address-book row runs in a named transaction, so either
                    // all rows go or none do.
                    SqlTransaction transaction = conn.BeginTransaction("Delete from tb_UserAddressBook");
                    
                    try
                    {
                        using (SqlCommand cmd = new SqlCommand("DELETE FROM tb_UserAddressBook", conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandTimeout = SQL_TIMEOUT;
                            cmd.Transaction = transaction;
                            cmd.ExecuteNonQuery();
                        }

                        transaction.Commit();
                    }
                    catch (Exception e)
                    {
                        try
                        {
                            transaction.Rollback();
                        }
                        catch (Exception ex)
                        {
                            m_log.ErrorFormat("__WebAPIContactGroupsDatabaseUtility__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());

                        }
                        m_log.ErrorFormat("__WebAPIContactGroupsDatabaseUtility__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, e.ToString());
                        // Rethrowing stops the lock block in GetGroupDetail before the refill and
                        // the cleanups, which would otherwise purge relations against a
                        // half-cleared table.
                        throw;
                    }
                }
            }

            m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__: Leave {0}", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Get available users.
        /// </summary>
        public List<string> GetAvailableUsers()
        {
            // Builds the list of selectable users and makes sure each one has a row in
            // tb_UserAddressBook. The returned list holds every name read, whether or not it was
            // newly inserted.
            m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__:Enter {0}", MethodBase.GetCurrentMethod().Name);
            int iCount = 0;
            List<string> strAvailableUser = new List<string>();

            using (SqlConnection conn = new SqlConnection(m_strConn))
            {
                using (DataTable myTable = new DataTable())
                {
                    // If tb_SystemConfiguration has no row with Name m_EnableSaaSMode and Value
                    // '1', every user name qualifies. Otherwise names that appear as an ID in
                    // tb_Account with Type=1 and Category=1 are left out. GetGroupSelectedUsers
                    // applies the same rule.
                    using (SqlCommand cmd = new SqlCommand("SELECT DISTINCT UserName FROM v_UserInfo WHERE NOT EXISTS(SELECT * FROM tb_SystemConfiguration WHERE Name='m_EnableSaaSMode' AND Value='1') OR UserName NOT IN (SELECT ID FROM tb_Account WHERE Type=1 AND Category=1)", conn))
                    {
                        using (SqlDataAdapter adp = new SqlDataAdapter(cmd))
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandTimeout = SQL_TIMEOUT;

                            // The connection is opened before Fill, so the adapter leaves it open
                            // afterwards and the transaction below can be started on it.
                            conn.Open();

                            try
                            {
                                adp.Fill(myTable);

                                if (myTable == null || myTable.Rows.Count == 0)
                                {
                                    m_log.Debug("__WebAPIContactGroupsDatabaseUtility__: No Record");
                                }
                            }
                            catch (SqlException ex)
                            {
                                m_log.ErrorFormat("__WebAPIContactGroupsDatabaseUtility__: {0}: SQL Exception {1}", MethodBase.GetCurrentMethod().Name, ex.Message);
                                // Both handlers log and rethrow before any insert happens, so a
                                // failed read leaves tb_UserAddressBook as
                                // RemoveUsersForSyncLatestAccount left it.
                                throw ex;
                            }
                            catch (Exception e)
                            {
                                m_log.ErrorFormat("__WebAPIContactGroupsDatabaseUtility__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, e.Message);
                                throw e;
                            }
                        }
                    }

                    // All inserts of this call share one transaction on the same connection, so
                    // the address book is either fully refilled or not refilled at all.
                    SqlTransaction transaction = conn.BeginTransaction("Insert into tb_UserAddressBook");

                    try
                    {
                        DataRow row;
                        for (int i_dr = 0; i_dr < myTable.Rows.Count; i_dr++)
                        {
                            // Reset per row so a count from the previous user cannot carry over if
                            // the scalar call throws.
                            iCount = 0;
                            row = myTable.Rows[i_dr];


                            // Select User Name
                            string strAvailableUsers = row["UserName"].ToString();
                            // The name joins the result list before the existence check, so names
                            // already in the address book are still returned.
                            strAvailableUser.Add(strAvailableUsers);

                            // The check runs inside the same transaction, so it also sees rows
                            // inserted earlier in this loop. A name already present is not
                            // inserted a second time.
                            using (SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM tb_UserAddressBook WHERE USER_ID = @USERNAME", conn))
                            {
                                cmd.CommandType = CommandType.Text;
                                cmd.CommandTimeout = SQL_TIMEOUT;
                                cmd.Transaction = transaction;
                                cmd.Parameters.Add(new SqlParameter("@USERNAME", SqlDbType.NVarChar, 64)).Value = strAvailableUsers;
                                // COUNT(*) comes back as an int, which makes the direct cast
                                // valid.
                                iCount = (int)cmd.ExecuteScalar();
                            }

                            if (iCount == 0) // not exist user id
                            {
                                // Insert User
                                using (SqlCommand cmd = new SqlCommand("INSERT INTO tb_UserAddressBook (USER_ID) VALUES (@USERNAME);", conn))
                                {
                                    cmd.CommandType = CommandType.Text;
                                    cmd.CommandTimeout = SQL_TIMEOUT;
                                    cmd.Transaction = transaction;
                                    cmd.Parameters.Add(new SqlParameter("@USERNAME", SqlDbType.NVarChar, 64)).Value = strAvailableUsers;
                                    cmd.ExecuteNonQuery();

                                }

                            }
                        }

                        // Committed only after every row has been checked, so readers outside this
                        // transaction see either the old or the full new address book.
                        transaction.Commit();
                    }
                    catch (Exception e)
                    {
                        try
                        {
                            transaction.Rollback();
                        }
                        catch (Exception ex)
                        {
                            m_log.ErrorFormat("__WebAPIContactGroupsDatabaseUtility__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());

                        }

                        m_log.ErrorFormat("__WebAPIContactGroupsDatabaseUtility__: {0}: Exception: {1}", MethodBase.GetCurrentMethod().Name, e.ToString());
                        // After a rollback the exception reaches GetGroupDetail, which reports
                        // DBException, and the two cleanup deletes that follow it in the lock are
                        // skipped.
                        throw;
                    }
                }
            }

            m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__: Leave {0}", MethodBase.GetCurrentMethod().Name);

            return strAvailableUser;
        }

        /// <summary>
        /// Delete the invalid records from tb_ugntfrelation whose ug_id is not a group and
        /// is not a user in tb_UserAddressBook.
        /// </summary>
        private void DeleteUGNtfRecordsWithDeletedGroupID()
        {
            m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__:Enter {0}", MethodBase.GetCurrentMethod().Name);

            try
            {
                using (SqlConnection conn = new SqlConnection(m_strConn))
                {
                    // Keeps every ug_id starting with '(G)' and removes any other ug_id missing
                    // from tb_UserAddressBook. For example, with the book holding only alice, rows
                    // for alice and '(G)sales' stay and a row for bob is deleted. It must run
                    // after the address book has been refilled.
                    using (SqlCommand cmd = new SqlCommand("DELETE FROM tb_ugntfrelation WHERE (NOT (ug_id like '(G)%')) AND (ug_id NOT IN (SELECT USER_ID FROM tb_UserAddressBook) )", conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandTimeout = SQL_TIMEOUT;
                        conn.Open();
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("__WebAPIContactGroupsDatabaseUtility__: {0}: SQL Exception :{1}", MethodBase.GetCurrentMethod().Name, e.Message);
                throw;
            }
            m_log.DebugFormat("__WebAPICommonDataUtility__: Leave {0}", MethodBase.GetCurrentMethod().Name);


        }
        /// <summary>
        /// Delete the invalid records from tb_GroupAndUserRelation whose USER_ID is not a group and
        /// is not a user in tb_UserAddressBook.
        /// </summary>
        private void DeleteUserGroupRecordsWithDeletedGroupID()
        {
            m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__:Enter {0}", MethodBase.GetCurrentMethod().Name);

            try
            {
                using (SqlConnection conn = new SqlConnection(m_strConn))
                {
                    // Same rule as DeleteUGNtfRecordsWithDeletedGroupID, applied to the USER_ID
                    // column of tb_GroupAndUserRelation. Run before the refill, it would remove
                    // every user link.
                    using (SqlCommand cmd = new SqlCommand("DELETE FROM tb_GroupAndUserRelation WHERE (NOT (USER_ID like '(G)%')) AND (USER_ID not in (select USER_ID from tb_userAddressBook) )", conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.CommandTimeout = SQL_TIMEOUT;
                        conn.Open();
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                m_log.ErrorFormat("__WebAPIContactGroupsDatabaseUtility__: {0}: SQL Exception :{1}", MethodBase.GetCurrentMethod().Name, e.Message);
                throw;
            }
            
            m_log.DebugFormat("__WebAPICommonDataUtility__: Leave {0}", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Get the selected users from the database by group_id
        /// SELECT USER_ID FROM tb_GroupAndUserRelation WHERE GROUP_ID = @GROUPID
        /// </summary>
        /// <param name="strGroupID">The GROUP_ID as where condition.</param>
        /// <returns>The selected user ids.</returns>
        private List<string> GetGroupSelectedUsers(string strGroupID)
        {
            m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__:Enter {0}", MethodBase.GetCurrentMethod().Name);
            List<string> strSelectedUsers = new List<string>();

            using (DataTable tmp_myTable = new DataTable())
            {
                try
                {
                    using (SqlConnection conn = new SqlConnection(m_strConn))
                    {
                        // Uses the same SaaS-mode filter as GetAvailableUsers, so members hidden
                        // from the available list are also hidden from the selected list.
                        using (SqlCommand cmd = new SqlCommand("SELECT USER_ID FROM tb_GroupAndUserRelation WHERE GROUP_ID=@GROUPID AND (NOT EXISTS(SELECT * FROM tb_SystemConfiguration WHERE Name='m_EnableSaaSMode' AND Value='1') OR USER_ID NOT IN (SELECT ID FROM tb_Account WHERE Type=1 AND Category=1))", conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandTimeout = SQL_TIMEOUT;
                            // The group id is matched exactly as given; callers pass it untrimmed.
                            cmd.Parameters.Add(new SqlParameter("@GROUPID", SqlDbType.VarChar, 64)).Value = strGroupID;
                            conn.Open();
                            using (SqlDataAdapter GetDataFromDB = new SqlDataAdapter(cmd))
                            {
                                GetDataFromDB.Fill(tmp_myTable);
                            }
                            if (tmp_myTable == null || tmp_myTable.Rows.Count == 0)
                            {
                                m_log.Debug("__WebAPIContactGroupsDatabaseUtility__: No Record");
                            }
                        }

                    }
                }
                catch (Exception e)
                {
                    m_log.ErrorFormat("__WebAPIContactGroupsDatabaseUtility__: {0}: SQL Exception :{1}", MethodBase.GetCurrentMethod().Name, e.Message);
                    // Rethrown to GetGroupDetail, which turns it into DBException.
                    throw;
                }


                // Get Selected user information according to user_id
                foreach (DataRow dr in tmp_myTable.Rows)
                {
                    // skip empty user names
                    if (dr["USER_ID"].ToString() != null && dr["USER_ID"].ToString() != "")
                    {
                        // A NULL column reads as an empty string through DBNull.ToString, so both
                        // NULL and empty ids are left out of the result.
                        strSelectedUsers.Add(dr["USER_ID"].ToString());
                    }
                }
            }
            m_log.DebugFormat("__WebAPICommonDataUtility__: Leave {0}", MethodBase.GetCurrentMethod().Name);
            return strSelectedUsers;
        }

        /// <summary>
        /// Get the additional emails from the database by group_id.
        /// SELECT Add_EMailAddress FROM tb_NtfUserGROUP WHERE GROUP_ID = @GROUPID
        /// </summary>
        /// <param name="strGroupID">The GROUP_ID as where condition.</param>
        /// <returns>The additional e-mail addresses.</returns>
        private List<string> GetAdditionalEmail(string strGroupID)
        {
            m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__:Enter {0}", MethodBase.GetCurrentMethod().Name);
            List<string> strAdditionalMail = new List<string>();

            using (DataTable tmp_myTable = new DataTable())
            {
                try
                {
                    using (SqlConnection conn = new SqlConnection(m_strConn))
                    {
                        // Returns at most one row when GROUP_ID is unique. The stored value is one
                        // string of addresses joined by semicolons, as InsertNewGroup and
                        // UpdateGroupAdditionalInfo write it.
                        using (SqlCommand cmd = new SqlCommand("SELECT Add_EMailAddress FROM tb_NtfUserGROUP WHERE GROUP_ID=@GROUPID;", conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandTimeout = SQL_TIMEOUT;
                            cmd.Parameters.Add(new SqlParameter("@GROUPID", SqlDbType.VarChar, 64)).Value = strGroupID;
                            conn.Open();
                            using (SqlDataAdapter GetDataFromDB = new SqlDataAdapter(cmd))
                            {
                                GetDataFromDB.Fill(tmp_myTable);
                            }
                            if (tmp_myTable == null || tmp_myTable.Rows.Count == 0)
                            {
                                m_log.Debug("__WebAPIContactGroupsDatabaseUtility__: No Record");
                            }
                        }

                    }
                }
                catch (Exception e)
                {
                    m_log.ErrorFormat("__WebAPIContactGroupsDatabaseUtility__: {0}: SQL Exception :{1}", MethodBase.GetCurrentMethod().Name, e.Message);
                    throw;
                }


                // Split the stored addresses
                foreach (DataRow dr in tmp_myTable.Rows)
                {
                    if (dr["Add_EMailAddress"].ToString() != null && dr["Add_EMailAddress"].ToString() != "")
                    {
                        // Example: "a@x; b@y;" splits into "a@x" and " b@y", and the empty piece
                        // after the last semicolon is dropped. Trim then gives "a@x" and "b@y". A
                        // piece made only of spaces survives the split and is added as an empty
                        // string.
                        foreach (string mail in dr["Add_EMailAddress"].ToString().Split((new string[] { ";" }),StringSplitOptions.RemoveEmptyEntries))
                        {
                            strAdditionalMail.Add(mail.Trim());
                        }
                    }

                }
            }
            m_log.DebugFormat("__WebAPICommonDataUtility__: Leave {0}", MethodBase.GetCurrentMethod().Name);
            return strAdditionalMail;
        }

        /// <summary>
        /// Get the group details by group id.
        /// </summary>
        /// <param name="strGroupID">The GROUP_ID.</param>
        /// <returns>The detail data for specific group.</returns>
        public AddandEditRootObject GetGroupDetail(string strGroupID)
        {
            // Collects the available users, the selected users and the extra addresses for one
            // group. Meta tells whether the data is complete.
            AddandEditRootObject rootObject = new AddandEditRootObject();
            List<string> strSelectedUser = new List<string>();
            List<string> strAdditionalMail = new List<string>();
            

            // Data is created up front so that it exists even when a later step fails.
            rootObject.Data = new AddandEditData();

            try
            {
                // The static lock makes the clear, refill and both cleanups run as one unit across
                // all instances in the process. Without it, one request could purge relation rows
                // while another has just emptied tb_UserAddressBook. The reads that follow run
                // outside the lock.
                lock (m_addressBookSync)
                {
                    RemoveUsersForSyncLatestAccount();
                    // Get Avaliabe Table
                    rootObject.Data.availables = GetAvailableUsers();

                    // Delete unused table in the database
                    DeleteUGNtfRecordsWithDeletedGroupID();

                    // Delete unused table in the database
                    DeleteUserGroupRecordsWithDeletedGroupID();
                }

                // Get group user information
                strSelectedUser = GetGroupSelectedUsers(strGroupID);


                // An empty member list is returned as null rather than as an empty list, so
                // clients must handle both.
                if (strSelectedUser.Count == 0)
                {
                    rootObject.Data.selected = null;
                }
                else
                {
                    rootObject.Data.selected = strSelectedUser;
                    //delete users from availables that are already in selected
                    foreach (string user in rootObject.Data.selected)
                    {
                        // Removes every occurrence of each member from the available list.
                        // Example: availables [alice, bob, carol] and selected [bob] leave
                        // availables [alice, carol].
                        rootObject.Data.availables.RemoveAll(item => item == user);
                    }

                }

                //Get additional EMail Address
                strAdditionalMail = GetAdditionalEmail(strGroupID);

                // As with selected, no addresses yields null rather than an empty list.
                if (strAdditionalMail.Count == 0)
                {
                    m_log.DebugFormat("__WebAPICommonDataUtility__: tmp_lstAdditionalEmail.Count == 0");
                    rootObject.Data.additional = null;
                }
                else
                {
                    m_log.DebugFormat("__WebAPICommonDataUtility__: tmp_lstAdditionalEmail.Count != 0");
                    rootObject.Data.additional = strAdditionalMail;
                }
                m_log.DebugFormat("__WebAPICommonDataUtility__: after replace == 0");

                rootObject.Meta = ContactGroupsReturnCodeUtility.CreateMeta(ContactGroupsGenericError.Success);

            }
            catch (Exception e)
            {
                m_log.DebugFormat("__WebAPICommonDataUtility__: Error: {0}", e.ToString());
                // Any helper failure becomes DBException. Data keeps whatever was filled before
                // the failure, so callers should check Meta first.
                rootObject.Meta = ContactGroupsReturnCodeUtility.CreateMeta(ContactGroupsGenericError.DBException);
            }


            return rootObject;
        }
        #endregion

        #region Add new Group

        /// <summary>
        /// Check whether the group is exist in the database.
        /// SELECT COUNT(*) FROM tb_NtfUserGROUP WHERE GROUP_ID = @GROUPID
        /// </summary>
        /// <param name="strGroupID">The Group id which need to check.</param>
        /// <returns>true-the group is exist.false-the group is not exist.</returns>
        private bool IsGroupExisted(string strGroupID)
        {
            bool ret = false;
            m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__:Enter {0}", MethodBase.GetCurrentMethod().Name);

            try
            {
                using (SqlConnection conn = new SqlConnection(m_strConn))
                {
                    using (SqlCommand query = new SqlCommand("SELECT COUNT(*) FROM tb_NtfUserGROUP WHERE GROUP_ID = @GROUPID;", conn))
                    {
                        query.CommandType = CommandType.Text;
                        query.CommandTimeout = SQL_TIMEOUT;

                        query.Parameters.Add(new SqlParameter("@GROUPID", SqlDbType.VarChar, 64)).Value = strGroupID;

                        conn.Open();

                        // A count above zero means the id is taken; the comparison follows the
                        // column's collation in the database.
                        if ((int)query.ExecuteScalar() > 0) //duplicated
                        {
                            ret = true;
                        }
                    }
                }

            }
            catch (Exception e)
            {
                m_log.ErrorFormat("__WebAPIContactGroupsDatabaseUtility__: {0}: SQL Exception :{1}", MethodBase.GetCurrentMethod().Name, e.Message);
                // Rethrown as is; AddNewGroup does not catch it, so the exception reaches its
                // caller.
                throw;
            }
            m_log.DebugFormat("__WebAPICommonDataUtility__: Leave {0}", MethodBase.GetCurrentMethod().Name);
            return ret;
        }
        /// <summary>
        /// Insert the new Group to tb_NtfUserGROUP.
        /// INSERT INTO tb_NtfUserGROUP (GROUP_ID, Add_EMailAddress, Add_MobilePhoneNumber, Add_PagerNumber, UserNum) 
        /// VALUES (@GruopID, @AddEmail, '', '', 0)
        /// </summary>
        /// <param name="input">The input paramters for creating a new group.</param>
        private void InsertNewGroup(AddandEditParam input)
        {
            m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__:Enter {0}", MethodBase.GetCurrentMethod().Name);

            //Add inputs' member--additional array to string
            string AddMail = null;
            // Joins the trimmed addresses with semicolons. Example: ["a@x ", " b@y"] becomes
            // "a@x;b@y", and an empty list becomes "". input.additional must not be null, since
            // foreach would throw.
            StringBuilder sb = new StringBuilder();
            foreach (string add in input.additional)
            {
                sb.Append(add.Trim() + ";");
            }
            // Drops only the trailing separator that the loop appended after the last address.
            if (sb.Length > 0)
                AddMail = sb.ToString().Remove(sb.Length - 1);
            else
                AddMail = "";

            try
            {
                using (SqlConnection conn = new SqlConnection(m_strConn))
                {
                    // The group row starts with UserNum 0 and empty phone and pager columns; only
                    // the id and the addresses come from the input.
                    using (SqlCommand query = new SqlCommand("INSERT INTO tb_NtfUserGROUP (GROUP_ID, Add_EMailAddress, Add_MobilePhoneNumber, Add_PagerNumber, UserNum) VALUES (@GruopID, @AddEmail, '', '', 0);", conn))
                    {
                        query.CommandType = CommandType.Text;
                        query.CommandTimeout = SQL_TIMEOUT;

                        // The id is stored trimmed, and DeleteGroupUserRelation and the relation
                        // inserts trim it the same way.
                        query.Parameters.Add(new SqlParameter("@GruopID", SqlDbType.VarChar, 64)).Value = input.id.Trim();
                        query.Parameters.Add(new SqlParameter("@AddEmail", SqlDbType.VarChar, 1025)).Value = AddMail.Trim();
                        conn.Open();
                        query.ExecuteNonQuery();
                    }
                }

            }
            catch (Exception e)
            {
                m_log.ErrorFormat("__WebAPIContactGroupsDatabaseUtility__: {0}: SQL Exception :{1}", MethodBase.GetCurrentMethod().Name, e.Message);
                throw;
            }
            m_log.DebugFormat("__WebAPICommonDataUtility__: Leave {0}", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Insert the group and user relations that do not exist yet.
        /// 1. SELECT COUNT(*) FROM tb_GroupAndUserRelation WHERE GROUP_ID = @GroupID AND USER_ID = @UserName
        /// 2. INSERT INTO tb_GroupAndUserRelation (GROUP_ID, USER_ID) VALUES (@GroupID, @UserName)
        /// </summary>
        /// <param name="input"></param>
        public void InsertNewGroupUserRelation(AddandEditParam input)
        {
            m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__:Enter {0}", MethodBase.GetCurrentMethod().Name);

            using (SqlConnection conn1 = new SqlConnection(m_strConn))
            {
                conn1.Open();
                // All existence checks and inserts for this group share one transaction, so either
                // every missing link is added or none is. input.selected must not be null.
                SqlTransaction trans = conn1.BeginTransaction("Insert group user relation");
                int iCount = 0;

                try
                {
                    foreach (string selUser in input.selected)
                    {
                        m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__:user {0}", selUser);

                        using (SqlCommand query = new SqlCommand("SELECT COUNT(*) FROM tb_GroupAndUserRelation WHERE GROUP_ID=@GruopID AND USER_ID=@UserName;", conn1))
                        {
                            query.CommandType = CommandType.Text;
                            query.CommandTimeout = SQL_TIMEOUT;

                            query.Parameters.Add(new SqlParameter("@GruopID", SqlDbType.VarChar, 64)).Value = input.id.Trim();
                            query.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 64)).Value = selUser.Trim();
                            query.Transaction = trans;

                            // Because the count runs inside the transaction, a user listed twice
                            // in input.selected is found on the second pass and inserted only
                            // once.
                            iCount = (int)query.ExecuteScalar();

                            m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__:cmd {0}", query.CommandText.ToString());
                            m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__:iCount {0}", iCount);
                        }
                        // Links that already exist are left untouched, so calling this on a group
                        // that already has members only adds the new ones.
                        if (iCount == 0)
                        {
                            m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__:iCount {0}", iCount);

                            using (SqlCommand query = new SqlCommand("INSERT INTO tb_GroupAndUserRelation (GROUP_ID, USER_ID) VALUES (@GruopID, @UserName);", conn1))
                            {
                                query.CommandType = CommandType.Text;
                                query.CommandTimeout = SQL_TIMEOUT;
                                query.Transaction = trans;
                                query.Parameters.Add(new SqlParameter("@GruopID", SqlDbType.VarChar, 64)).Value = input.id.Trim();
                                query.Parameters.Add(new SqlParameter("@UserName", SqlDbType.VarChar, 64)).Value = selUser.Trim();
                                m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__:cmd {0}", query.CommandText.ToString());
                                
                                query.ExecuteNonQuery();
                            }
                        }
                    }

                    m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__:commit");
                    trans.Commit();
                }
                catch (Exception e)
                {
                    try
                    {
                        trans.Rollback();
                    }
                    catch (Exception e1)
                    {
                        m_log.ErrorFormat("__WebAPIContactGroupsDatabaseUtility__: {0}: SQL Exception :{1}", MethodBase.GetCurrentMethod().Name, e1.ToString());
                        // If the rollback itself fails, that rollback exception propagates and the
                        // original error is not logged.
                        throw;
                    }
                    m_log.ErrorFormat("__WebAPIContactGroupsDatabaseUtility__: {0}: SQL Exception :{1}", MethodBase.GetCurrentMethod().Name, e.ToString());
                    // Rethrown so that AddNewGroup and UpdateGroupInfo see the failure.
                    throw;
                }
            }
            m_log.DebugFormat("__WebAPICommonDataUtility__: Leave {0}", MethodBase.GetCurrentMethod().Name);
        }
        /// <summary>
        /// Creates a group only if its id is free; an existing id returns DuplicateNotAllowed and
        /// nothing is written. Otherwise the group row is inserted and committed first, then the
        /// relations in their own transaction. An exception from either step reaches the caller,
        /// and a failure in the relation step leaves the group row in place without members.
        /// </summary>
        public GeneralMeta AddNewGroup(AddandEditParam input)
        {
            GeneralMeta ret = new GeneralMeta();
            // Check if this group is exist
            if (IsGroupExisted(input.id))
            {
                ret = ContactGroupsReturnCodeUtility.CreateMeta(ContactGroupsGenericError.DuplicateNotAllowed);
            }
            else
            {
                //Add new user group
                InsertNewGroup(input);
                // Add group and user relations
                InsertNewGroupUserRelation(input);
                ret = ContactGroupsReturnCodeUtility.CreateMeta(ContactGroupsGenericError.Success);
            }
            return ret;
        }
        #endregion

        #region delete Group
        /// <summary>
        /// Deletes the groups named in a comma-separated list and removes their references from the
        /// notification tables. All groups are handled in one transaction, so either all are
        /// deleted or none are.
        /// </summary>
        public ContactGroupsList DeleteGroups(string GroupIDs)
        {
            m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__: Enter {0} >>>", MethodBase.GetCurrentMethod().Name);

            // Empty pieces are dropped, so "a,,b," yields a and b. An empty string deletes nothing
            // and still returns Success. A null string throws before the try.
            string[] groupArray= GroupIDs.Split(new string[] { "," },StringSplitOptions.RemoveEmptyEntries);
            
            ContactGroupsList ret = new ContactGroupsList();
            // Meta starts as Success and is replaced by DBError only if the batch fails.
            ret.Meta = ContactGroupsReturnCodeUtility.CreateMeta(ContactGroupsGenericError.Success);
            using (SqlConnection conn = new SqlConnection(m_strConn))
            {
                conn.Open();

                SqlTransaction transaction = conn.BeginTransaction("Delete Contact Groups");

                // One batch per group, in this order: its notification relations, its entry in
                // each of the four SeledUGList columns (the id followed by a semicolon, replaced
                // with nothing across every row), its user links and finally the group row itself.
                // For example, SeledUGList "P;Q;" becomes "Q;" when P is the id being removed.
                string commandText = $@"DELETE FROM dbo.tb_UGNtfRelation
WHERE UG_ID = @GROUPID;

UPDATE dbo.tb_SendEMailNotification
SET SeledUGList = REPLACE(SeledUGList, @GROUPID + ';', '');

UPDATE dbo.tb_SendNTEventLogNotification
SET SeledUGList = REPLACE(SeledUGList, @GROUPID + ';', '');

UPDATE dbo.tb_SendSNMPTrapNotification
SET SeledUGList = REPLACE(SeledUGList, @GROUPID + ';', '');

UPDATE dbo.tb_SendSysLogNotification
SET SeledUGList = REPLACE(SeledUGList, @GROUPID + ';', '');

DELETE FROM tb_GroupAndUserRelation WHERE GROUP_ID=@GROUPID;

DELETE FROM tb_NtfUserGROUP WHERE GROUP_ID=@GROUPID;";

                try
                {
                    // Each group gets a new command on the same connection and transaction, so one
                    // failing group undoes the deletions of the groups before it.
                    foreach (string Gid in groupArray)
                    {
                        using (SqlCommand query = new SqlCommand(commandText, conn))
                        {
                            

                            // Each id is trimmed and prefixed with
                            // ContactGroupsDataResource.GROUPMARK, so callers pass bare ids
                            // without that prefix.
                            query.Parameters.Add(new SqlParameter("@GROUPID", SqlDbType.VarChar, 64)).Value = ContactGroupsDataResource.GROUPMARK+Gid.Trim();
                            query.Transaction = transaction;
                            query.CommandType = CommandType.Text;
                            query.CommandTimeout = SQL_TIMEOUT;


                            query.ExecuteNonQuery();
                        }
                    }

                    
                    // Committed once after the loop, which makes the whole list atomic.
                    transaction.Commit();

                }
                catch (Exception ex)
                {
                    // The failure is reported only through Meta. The exception is logged at debug
                    // level and not rethrown.
                    ret.Meta = ContactGroupsReturnCodeUtility.CreateMeta(ContactGroupsGenericError.DBError);
                    try
                    {
                        transaction.Rollback();
                    }
                    catch (Exception ex1)
                    {
                        m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__: {0} : {1}", MethodBase.GetCurrentMethod().Name, ex1.ToString());
                    }
                    m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__: {0} : {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
                }

            }
            m_log.DebugFormat("__RestfulServiceUtility__: Leave {0} <<< ", MethodBase.GetCurrentMethod().Name);
            return ret;
        }
        #endregion

        #region Update Group Info
        /// <summary>
        /// Delete the Group and User relation.
        /// DELETE FROM tb_GroupAndUserRelation WHERE GROUP_ID = @GROUPID
        /// </summary>
        /// <param name="GroupID">GroupId.</param>
        private void DeleteGroupUserRelation(string GroupID)
        {
            m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__: Enter {0} >>>", MethodBase.GetCurrentMethod().Name);

            // Removes every user link of one group in its own committed transaction.
            // UpdateGroupInfo relies on this to start the relation rebuild from an empty set.
            using (SqlConnection conn = new SqlConnection(m_strConn))
            {
                conn.Open();

                using (SqlTransaction transaction = conn.BeginTransaction("Delete Group and User relation"))
                {

                    try
                    {
                        using (SqlCommand query = new SqlCommand("DELETE FROM tb_GroupAndUserRelation WHERE GROUP_ID=@GROUPID;", conn))
                        {
                            // GroupID is used as passed; UpdateGroupInfo trims it beforehand.
                            query.Parameters.Add(new SqlParameter("@GROUPID", SqlDbType.VarChar, 64)).Value = GroupID;
                            query.Transaction = transaction;
                            query.CommandType = CommandType.Text;
                            query.CommandTimeout = SQL_TIMEOUT;
                            query.ExecuteNonQuery();
                        }



                        transaction.Commit();
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            transaction.Rollback();
                        }
                        catch (Exception ex1)
                        {
                            m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__: {0} : {1}", MethodBase.GetCurrentMethod().Name, ex1.ToString());

                            // A failed rollback propagates its own exception, and the original
                            // error is then not logged.
                            throw;
                        }

                        m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__: {0} : {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
                        throw;
                    }
                }
            }
            m_log.DebugFormat("__RestfulServiceUtility__: Leave {0} <<< ", MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Update Addition Information for Group.
        /// UPDATE tb_NtfUserGROUP SET Add_EMailAddress = @AdditionalMail, 
        /// Add_MobilePhoneNumber = '', Add_PagerNumber = '' WHERE GROUP_ID = @GroupID
        /// </summary>
        /// <param name="input"></param>
        private void UpdateGroupAdditionalInfo(AddandEditParam input)
        {
            m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__: Enter {0} >>>", MethodBase.GetCurrentMethod().Name);

            // Builds the same semicolon-joined address string as InsertNewGroup. Example: ["a@x",
            // "b@y"] becomes "a@x;b@y".
            string AddMail = null;
            StringBuilder sb = new StringBuilder();
            foreach (string add in input.additional)
            {
                sb.Append(add.Trim() + ";");
            }
            if (sb.Length > 0)
                AddMail = sb.ToString().Remove(sb.Length - 1);
            else
                AddMail = "";

            using (SqlConnection conn = new SqlConnection(m_strConn))
            {
                conn.Open();

                try
                {
                    // Overwrites the addresses and clears the phone and pager columns. An id with
                    // no matching group updates zero rows, which is not checked.
                    using (SqlCommand query_UpNtfUserGroup = new SqlCommand("UPDATE tb_NtfUserGROUP SET Add_EMailAddress = @AdditionalMail, Add_MobilePhoneNumber = '', Add_PagerNumber = '' WHERE GROUP_ID = @GroupID;", conn))
                    {
                        query_UpNtfUserGroup.Parameters.Add(new SqlParameter("@GROUPID", SqlDbType.VarChar, 64)).Value = input.id.Trim();
                        query_UpNtfUserGroup.Parameters.Add(new SqlParameter("@AdditionalMail", SqlDbType.VarChar, 1025)).Value = AddMail;
                        query_UpNtfUserGroup.CommandType = CommandType.Text;
                        query_UpNtfUserGroup.CommandTimeout = SQL_TIMEOUT;
                        // Runs without a transaction, as one statement on its own connection.
                        query_UpNtfUserGroup.ExecuteNonQuery();
                    }
                }
                catch (Exception e)
                {
                    m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__: {0} : {1}", MethodBase.GetCurrentMethod().Name, e.ToString());
                    throw;
                }
            }
            m_log.DebugFormat("__RestfulServiceUtility__: Leave {0} <<< ", MethodBase.GetCurrentMethod().Name);
        }
        /// <summary>
        /// Update Group information.
        /// </summary>
        /// <param name="input">The input data for updating.</param>
        public GeneralMeta UpdateGroupInfo(AddandEditParam input)
        {
            // Replaces a group's member list and addresses. Each step commits on its own, so a
            // failure in a later step leaves the earlier steps' changes in place. For example, if
            // the insert fails after the delete, the group has no members.
            GeneralMeta ret = new GeneralMeta();
            // Deleting first and then inserting makes the stored links equal to input.selected
            // instead of adding to the old set. Any exception from the three steps becomes
            // DBException.
            try
            {
                // Delete Group and User relation
                DeleteGroupUserRelation(input.id.Trim());

                // Insert new Group and User relation
                InsertNewGroupUserRelation(input);

                // Update Group additional information.
                UpdateGroupAdditionalInfo(input);
                ret = ContactGroupsReturnCodeUtility.CreateMeta(ContactGroupsGenericError.Success);
            }
            catch (Exception e)
            {
                ret = ContactGroupsReturnCodeUtility.CreateMeta(ContactGroupsGenericError.DBException);
                m_log.DebugFormat("__WebAPIContactGroupsDatabaseUtility__: {0} : {1}", MethodBase.GetCurrentMethod().Name, e.ToString());
            }

            return ret;
        }
        #endregion


    }
}
