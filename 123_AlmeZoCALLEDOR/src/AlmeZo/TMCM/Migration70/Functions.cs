/*
 * Runs one-off database and configuration changes that set up menus and user state during a
 * migration. UpdateWhatsNewStatus clears a column on every user row. UpdateMenuHideList reads the
 * semicolon-separated hidden-menu list from the system config and adds or removes two menu IDs
 * based on what it finds. It checks for AD server settings in the database, and for cascading
 * status from a database row and a cfg file. When the cascading menu ends up hidden, it also
 * deletes cascading tree nodes. HideMDRMenu adds one more ID to the same list. Each public method
 * logs entry and exit and returns false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

using log4net;
using AlmeZo.CALLEDOR.Migration70;
using Migration = AlmeZo.CALLEDOR.Migration;
using MigrationJobExecutor = AlmeZo.CALLEDOR.MigrationJobExecutor;


namespace AlmeZo.TMCM.Migration70
{
    public class MigrateMenu
    {
        /// <summary>
        /// Tag printed in brackets at the start of every log line from this class, so its messages
        /// can be filtered in the shared migration log.
        /// </summary>
        private const string m_dbg = "MigMenu70";
        private static readonly log4net.ILog m_logger = Migration.Logger.Instance;

        /// <summary>
        /// Resets LoginView to NULL for every tb_UserInfo row, since the UPDATE has no WHERE
        /// clause. Returns true only when the statement completes, and false after logging any
        /// exception.
        /// </summary>
        public bool UpdateWhatsNewStatus()
        {
            m_logger.DebugFormat("[{0}]__{1}__: {2}: Enter Function", m_dbg, GetType().Name, MethodBase.GetCurrentMethod().Name);
            bool result = false;
            try
            {
                string strSQL = "UPDATE tb_UserInfo SET LoginView = NULL";

                using (SqlConnection conn = new SqlConnection(Migration.MigUtil.GetConnectionString()))
                {
                    using (SqlCommand cmd = new SqlCommand(strSQL, conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        // The timeout is in seconds; the update touches the whole table, so it
                        // gets more time than the default.
                        cmd.CommandTimeout = 120;

                        conn.Open();
                        cmd.ExecuteNonQuery();
                        result = true;
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("[{0}]__{1}__: {2}: Migrate Failed, Error Messgae = {3}", m_dbg, GetType().Name, MethodBase.GetCurrentMethod().Name, e.ToString());
            }
            m_logger.DebugFormat("[{0}]__{1}__: {2}: Leave Function", m_dbg, GetType().Name, MethodBase.GetCurrentMethod().Name);
            return result;
        }

        /// <summary>
        /// Syncs hidden menu IDs 6250 and 6060 with the current setup and writes the list back to
        /// the config. Returns false if the AD query, the cascading check or the folder cleanup
        /// fails. When cleanup runs, its own result becomes the return value.
        /// </summary>
        public bool UpdateMenuHideList()
        {
            m_logger.DebugFormat("[{0}]__{1}__: {2}: Enter Function", m_dbg, GetType().Name, MethodBase.GetCurrentMethod().Name);
            bool result = false;
            MigrationJobExecutor.Utils.SystemConfigXmlUtil sysConfig = new MigrationJobExecutor.Utils.SystemConfigXmlUtil();
            string menuIdHideList = String.Empty;

            // When the key is missing, the list starts with both managed IDs hidden; any stored
            // value is used as it is.
            if (!sysConfig.GetValue("m_MenuIdHideList", out menuIdHideList))
            {
                menuIdHideList = "6250;6060;";
            }
            // Splitting a value with a trailing separator yields an empty last entry. For example,
            // "6250;6060;" gives ["6250","6060",""]. Such entries are removed before the list is
            // saved.
            List<String> menuListCurrent = new List<String>(menuIdHideList.Split(new[] { ';' }));
            try
            {
                //check AD menu
                string strSQL = "SELECT TOP 1 * FROM tb_ADServiceSetting WITH(NOLOCK) WHERE ServerType IN (2,3)";
                using (SqlConnection conn = new SqlConnection(Migration.MigUtil.GetConnectionString()))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(strSQL, conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            // Any row with ServerType 2 or 3 counts as an AD server being set up.
                            if (!reader.HasRows)
                            {
                                //No AD server, can add 6250
                                if (!menuListCurrent.Contains("6250")) { menuListCurrent.Add("6250"); }
                            }
                            else
                            {
                                //has AD, menu must be shown
                                if (menuListCurrent.Contains("6250")) { menuListCurrent.Remove("6250"); }
                            }
                            // This is only reached when the AD query succeeds. Any failure jumps
                            // to the catch, so the cascading check below then always runs.
                            result = true;
                        }
                    }
                }

                //check CASCADING menu
                if (result)
                {
                    // None means neither the parent check nor the child check matched; in that
                    // case the cascading menu is hidden.
                    if (GetCasStatus() == eCasStatus.None)
                    {
                        if (!menuListCurrent.Contains("6060")) { menuListCurrent.Add("6060"); }
                    }
                    else
                    {
                        if (menuListCurrent.Contains("6060")) { menuListCurrent.Remove("6060"); }
                    }
                }

                menuListCurrent.RemoveAll(str => String.IsNullOrEmpty(str));
                // The list is rejoined without a trailing separator. For example, ["6250","6060"]
                // becomes "6250;6060".
                menuIdHideList = String.Join(";", menuListCurrent);
                sysConfig.SetValue("m_MenuIdHideList", menuIdHideList);

                // Folder cleanup runs only after the new list has been saved and only when
                // cascading is inactive. A cleanup failure therefore leaves the saved list in
                // place.
                if (menuListCurrent.Contains("6060"))
                {
                    result = DealWithCascadingFolder();
                }
            }
            catch (Exception e)
            {
                result = false;
                m_logger.ErrorFormat("[{0}]__{1}__: {2}: Migrate Failed, Error Messgae = {3}", m_dbg, GetType().Name, MethodBase.GetCurrentMethod().Name, e.ToString());
            }
            m_logger.DebugFormat("[{0}]__{1}__: {2}: Leave Function", m_dbg, GetType().Name, MethodBase.GetCurrentMethod().Name);
            return result;
        }

        /// <summary>
        /// Makes sure menu ID 6500 is in the hidden-menu list, keeping every entry already there.
        /// Returns false if reading, editing or saving the config throws.
        /// </summary>
        public bool HideMDRMenu()
        {
            m_logger.DebugFormat("[{0}]__{1}__: {2}: Enter Function", m_dbg, GetType().Name, MethodBase.GetCurrentMethod().Name);
            bool result = false;
            try
            {
                MigrationJobExecutor.Utils.SystemConfigXmlUtil sysConfig = new MigrationJobExecutor.Utils.SystemConfigXmlUtil();
                string menuIdHideList = String.Empty;

                if (!sysConfig.GetValue("m_MenuIdHideList", out menuIdHideList))
                {
                    // The default already contains 6500, so a missing key saves the three IDs
                    // shown.
                    menuIdHideList = "6250;6060;6500;";
                }
                List<String> menuListCurrent = new List<String>(menuIdHideList.Split(new[] { ';' }));
                if (!menuListCurrent.Contains("6500")) { menuListCurrent.Add("6500"); }

                menuListCurrent.RemoveAll(str => String.IsNullOrEmpty(str));
                menuIdHideList = String.Join(";", menuListCurrent);
                // Unlike UpdateMenuHideList, this keeps a trailing separator. For example,
                // ["6250","6060","6500"] is saved as "6250;6060;6500;".
                if (!menuIdHideList.EndsWith(";")) { menuIdHideList += ";"; }
                sysConfig.SetValue("m_MenuIdHideList", menuIdHideList);
                result = true;
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("[{0}]__{1}__: {2}: Migrate Failed, Error Messgae = {3}",
                    m_dbg, GetType().Name, MethodBase.GetCurrentMethod().Name, e.ToString());
            }
            m_logger.DebugFormat("[{0}]__{1}__: {2}: Leave Function", m_dbg, GetType().Name, MethodBase.GetCurrentMethod().Name);
            return result;
        }

        /// <summary>
        /// Removes tree nodes linked to system nodes of Type 3, then calls sp_aclRecountTree.
        /// Returns true when nothing matched or both steps succeeded, and false after logging any
        /// failure.
        /// </summary>
        private bool DealWithCascadingFolder()
        {
            m_logger.DebugFormat("[{0}]__{1}__: {2}: Enter Function", m_dbg, GetType().Name, MethodBase.GetCurrentMethod().Name);
            bool result = true;
            try
            {
                string strSQL = "SELECT TOP 1 * FROM tb_TreeNode AS TN WITH (NOLOCK) "
                    + "INNER JOIN tb_SystemNode AS SN ON SN.Type=3 AND SN.Guid= TN.Guid";
                using (SqlConnection conn = new SqlConnection(Migration.MigUtil.GetConnectionString()))
                {
                    conn.Open();

                    // Set to true when the join finds at least one matching row, which is the
                    // signal to run the delete.
                    bool isEmpty = false;
                    using (SqlCommand cmd = new SqlCommand(strSQL, conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            // The reader is disposed before the next command runs, because this
                            // connection is reused for the delete and the stored procedure.
                            if (reader.HasRows) { isEmpty = true; }
                        }
                    }
                    if (isEmpty)
                    {
                        strSQL = "DELETE TN FROM tb_TreeNode TN INNER JOIN tb_SystemNode SN"
                            + " ON SN.Guid= TN.Guid WHERE SN.Type=3";

                        using (SqlCommand cmd = new SqlCommand(strSQL, conn))
                        {
                            cmd.CommandType = CommandType.Text;
                            cmd.CommandTimeout = 120;

                            cmd.ExecuteNonQuery();
                        }

                        // The stored procedure runs only after the delete and only when matching
                        // rows were found.
                        using (SqlCommand cmd = new SqlCommand("sp_aclRecountTree", conn))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.CommandTimeout = 120;

                            cmd.ExecuteNonQuery();
                        }
                    }
                }

            }
            catch (Exception e)
            {
                result = false;
                m_logger.ErrorFormat("[{0}]__{1}__: {2}: Migrate Failed, Error Messgae = {3}", m_dbg, GetType().Name, MethodBase.GetCurrentMethod().Name, e.ToString());
            }
            m_logger.DebugFormat("[{0}]__{1}__: {2}: Leave Function", m_dbg, GetType().Name, MethodBase.GetCurrentMethod().Name);
            return result;
        }

        /// <summary>
        /// The child check runs after the parent check and overwrites its result, so a server
        /// matching both reports Child.
        /// </summary>
        private eCasStatus GetCasStatus()
        {
            // If a check throws, the error is logged and passed on. The caller then skips the
            // save and the cascading folder cleanup.
            eCasStatus returnValue = eCasStatus.None;
            m_logger.DebugFormat("[{0}]__{1}__: {2}: Enter Function", m_dbg, GetType().Name, MethodBase.GetCurrentMethod().Name);
            try
            {
                if (isCasParent())
                {
                    returnValue = eCasStatus.Parent;
                }
                if (isCasChild())
                {
                    returnValue = eCasStatus.Child;
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("[{0}]__{1}__: {2}: Get Cascading status Failed, Error Messgae = {3}",
                    m_dbg, GetType().Name, MethodBase.GetCurrentMethod().Name, e.ToString());
                throw;
            }
            m_logger.DebugFormat("[{0}]__{1}__: {2}: Leave Function", m_dbg, GetType().Name, MethodBase.GetCurrentMethod().Name);
            return returnValue;
        }

        /// <summary>
        /// Reads PARENT_SERVER_CASCADED from a cfg file given by a relative path. Only the exact
        /// string "1" counts as a child. Any exception is logged and swallowed, so a read error
        /// yields false instead of reaching GetCasStatus.
        /// </summary>
        private bool isCasChild()
        {
            bool result = false;

            try
            {
                string casValue = Migration.MigUtil.IniReadValue(@"..\COMMON\BRAVIBEX\BRAVIBEX.cfg", "PARENT_SERVER_CASCADED");
                if (casValue == "1")
                {
                    result = true;
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("[{0}]__{1}__: {2}: Check BRAVIBEX.cfg for Cascading Failed, Error Messgae = {3}",
                    m_dbg, GetType().Name, MethodBase.GetCurrentMethod().Name, e.ToString());
            }

            return result;
        }
        /// <summary>
        /// Reports a parent when any tb_EntityInfo row has EI_ProductType 56. Query errors are
        /// logged and rethrown, and GetCasStatus passes them on to the caller.
        /// </summary>
        private bool isCasParent()
        {
            bool result = false;
            try
            {
                string strSQL = "SELECT TOP 1 * FROM tb_EntityInfo WHERE EI_ProductType=56";
                using (SqlConnection conn = new SqlConnection(Migration.MigUtil.GetConnectionString()))
                {
                    conn.Open();
                    using (SqlCommand cmd = new SqlCommand(strSQL, conn))
                    {
                        cmd.CommandType = CommandType.Text;
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.HasRows) { result = true; }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                m_logger.ErrorFormat("[{0}]__{1}__: {2}: Check EntityInfo for Cascading Failed, Error Messgae = {3}",
                    m_dbg, GetType().Name, MethodBase.GetCurrentMethod().Name, e.ToString());
                throw;
            }
            return result;
        }
    }

    public class CMUser
    {
        public string ID { get; set; }
        public string GUID { get; set; }
    }
}
