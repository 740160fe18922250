/*
 * Holds one role's identifiers, name, description and its numeric type, category,
 * compliance-officer flag and permission, and loads the role's menu permissions from SQL Server on
 * demand. GetAclMenuList fills a per-instance list from tb_AccountMenuRelation, keyed by the role
 * guid. It queries only when the list is empty and hands back the same list on later calls. A list
 * supplied through the AclMenuList setter stops the query for as long as it holds entries.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using log4net;
using System.Data;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.RoleManager
{
    public class CALLEDOR_Role
    {
        #region "Field"
        private static readonly ILog m_log = LogManager.GetLogger(typeof(CALLEDOR_RoleProvider));

        private string m_roleGuid             = null;
        private string m_creatorGuid              = null;
        private string m_cmGuid               = null;
        private string m_roleName             = null;
        private string m_description          = null;
        private int    m_roleType             = 0;
        private int    m_roleCategory         = 0;
        private int    m_isDLPComplianceOfficer = 0;
        private int    m_rolePermission       = 0;

        #endregion

        #region "Properties"

        public object AccountGuid
        {
            get 
            {
                return m_roleGuid;
            }
        }

        public object CreatorGuid
        {
            get
            {
                return m_creatorGuid;
            }
        }

        public object GetCMGuid
        {
            get
            {
                return m_cmGuid;
            }
        }

        public string RoleName
        {
            get { return m_roleName; }
            set { m_roleName = value; }
        }

        public string Description
        {
            get { return m_description; }
            set { m_description = value; }
        }

        public int RoleType
        {
            get
            {
                return m_roleType;
            }
        }

        public int RoleCategory
        {
            get { return m_roleCategory; }
            set { m_roleCategory = value; }
        }

        public int isDLPComplianceOfficer
        {
            get { return m_isDLPComplianceOfficer; }
            set { m_isDLPComplianceOfficer = value; }
        }

        public int RolePermission
        {
            get { return m_rolePermission; }
            set { m_rolePermission = value; }
        }

        public List<KeyValuePair<string, int>> AclMenuList
        {
            set { m_aclMenuList = value; }
        }

        /// <summary>
        /// Cache behind GetAclMenuList; it starts empty, so the first call queries the database.
        /// </summary>
        private List<KeyValuePair<string, int>> m_aclMenuList = new List<KeyValuePair<string, int>>();
        #endregion
        #region "Public Method"
        /// <summary>
        /// nPermission is 255 when omitted. roleType can only be set here, because RoleType has no
        /// setter.
        /// </summary>
        public CALLEDOR_Role(String accountGuid, String creatorGuid, String cmGuid, string roleName, string description, int roleType, int roleCategory, int isDLPComplianceOfficer, int nPermission = 255)
        {
            m_roleName = roleName;
            m_description = description;
            m_roleGuid = accountGuid;
            m_creatorGuid = creatorGuid;
            m_cmGuid = cmGuid;
            m_roleType = roleType;
            m_roleCategory = roleCategory;
            m_isDLPComplianceOfficer = isDLPComplianceOfficer;
            m_rolePermission = nPermission;
        }
        public List<KeyValuePair<string, int>> GetAclMenuList(string connectionString)
        {
            // An empty list counts as not loaded, so a role with no matching rows is queried again
            // on every call.
            if (m_aclMenuList.Count == 0)
            {
                try
                {
                    using (SqlConnection conn = new SqlConnection(connectionString))
                    using (SqlCommand command = new SqlCommand("SELECT menuid, permission FROM tb_AccountMenuRelation WHERE accguid = @AccountTypeID", conn))
                    {
                        // The role guid is sent as a fixed 36-character char parameter, the length
                        // of a hyphenated GUID string (8-4-4-4-12 hex digits plus four hyphens).
                        command.Parameters.Add("@AccountTypeID", SqlDbType.Char, 36).Value = m_roleGuid;
                        conn.Open();
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            string menuID = "";
                            int permission = 0;
                            while (reader.Read())
                            {
                                menuID = reader.GetString(0);
                                // permission is declared outside the loop, so a NULL permission
                                // keeps the value read for the previous row, or 0 on the first
                                // row.
                                if (!reader.IsDBNull(1))
                                {
                                    permission = reader.GetInt32(1);
                                }

                                // Rows are appended in reader order, and a repeated menu id is
                                // kept as a separate entry.
                                m_aclMenuList.Add(new KeyValuePair<string, int>(menuID, permission));
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // Only SqlException is caught. It is logged with the role guid, and the method
                    // still returns the list, which may hold the rows read before the failure.
                    // Other exceptions propagate to the caller.
                    m_log.Error(string.Format(" SQL Exception : Get menu list by account type guid, {0}, fail. ", m_roleGuid), ex);
                }
            }
            // Returns the cached list itself, so a caller's changes to it alter what later calls
            // return.
            return m_aclMenuList;
        }
        #endregion
    }
}
