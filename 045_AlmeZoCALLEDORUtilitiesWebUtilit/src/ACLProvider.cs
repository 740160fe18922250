/*
 * Exposes access-control lookups and product-tree edits over a SQL Server database, plus a bulk
 * replacement of one user's resource permissions. An ACLProvider instance forwards almost every
 * public call to a private implementation object chosen in its constructor. That object keeps only
 * a connection string and a command timeout, and each call opens and disposes its own connection.
 * Callers must construct the provider, then call Initial with a connection string, and optionally
 * SetTimeout, before any query. UpdateUserResourcePermission works on its own. It takes its own
 * connection string and runs delete, temp table, bulk copy and stored procedure in one
 * transaction, guarded by a lock shared by every instance.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Specialized;
using log4net;
using log4net.Config;
using AlmeZo.CALLEDOR.Utilities.Performance;
using AlmeZo.TMCM.Utilities.WebUtilities;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities
{
    /// <summary>
    /// Thin facade: apart from MappingTypeFromUIToDM, GetSQLDBCollation and
    /// UpdateUserResourcePermission, each member passes its arguments unchanged to implementation
    /// and returns that result as is.
    /// </summary>
    public class ACLProvider
    {
        /// <summary>
        /// Static logger shared by the outer class and by the nested database provider, which
        /// writes its debug SQL traces through this same field.
        /// </summary>
        private static readonly log4net.ILog m_logger = LogManager.GetLogger(typeof(ACLProvider));
        /// <summary>
        /// Assigned once in the constructor by both switch branches, so it is never null after
        /// construction; every forwarding method depends on it.
        /// </summary>
        private ACLImplementationInterface implementation;
        /// <summary>
        /// Static, so one lock object serves all ACLProvider instances in the process;
        /// UpdateUserResourcePermission holds it from temp-table creation through commit.
        /// </summary>
        private static object myLock = new object();

        /// <summary>
        /// Selects the backend in the constructor; only one distinct numeric value exists, because
        /// SystemDB is declared equal to DATABASE.
        /// </summary>
        public enum ACLProviderType
        {
            DATABASE,
            // The name 064 (WidgetSettingReplicator) asks for: the same system database provider.
            SystemDB = DATABASE
        }


        /// <summary>
        /// Any providertype, including a value cast from an integer outside the enum, ends in the
        /// default branch or the DATABASE branch, and both create the same database provider. The
        /// new provider has no connection string until Initial is called.
        /// </summary>
        public ACLProvider(ACLProviderType providertype)
        {
            switch (providertype)
            {
                case ACLProviderType.DATABASE:
                    {
                        implementation = new ACLDatabaseProvider();
                    }
                    break;

                default:
                    {
                        implementation = new ACLDatabaseProvider();
                    }
                    break;
            }
        }

        /// <summary>
        /// Timeout is in seconds and becomes CommandTimeout on every stored-procedure command the
        /// implementation builds. Until this is called the field is 0, which SqlCommand treats as
        /// no limit. It does not affect UpdateUserResourcePermission, which uses its own fixed
        /// timeouts.
        /// </summary>
        public void SetTimeout(int Timeout)
        {
            implementation.SetTimeout(Timeout);
        }

        /// <summary>
        /// Stores the string as the connection string for all later implementation calls; the
        /// database implementation returns true without opening a connection, so a bad string only
        /// fails on the first query.
        /// </summary>
        public bool Initial(string initialstring)
        {
            return implementation.Initial( initialstring ); 
        }

        /// <summary>
        /// Returns null rather than an empty array when the procedure yields no rows, so callers
        /// must test for null.
        /// </summary>
        public string[] GetGuidListByUserGuidPermission(string UserGuid, ResourcePermission Permission)
        {
            return implementation.GetGuidListByUserGuidAndPermission(UserGuid, Permission );
        }

        public DataTable GetDetailedGuidListTableByByUserGuidAndPermission(string UserGuid, ResourcePermission Permission)
        {
            return implementation.GetDetailedGuidListTableByByUserGuidAndPermission(UserGuid, Permission);
        }

        public DataTable GetDetailedChildGuidListTableByParentGuidUserGuid(string UserGuid, string ParentGuid)
        {
            return implementation.GetDetailedChildGuidListTableByParentGuidUserGuid(UserGuid, ParentGuid);
        }

        /// <summary>
        /// Writes through immediately on its own connection; there is no transaction spanning
        /// several tree edits, so a sequence of Insert, Edit and Drop calls is not atomic.
        /// </summary>
        public void InsertTreeNode(string Guid, TreeEntityType type, string DisplayName, string ParentGuid, string IconName)
        {
            implementation.InsertTreeNode(Guid, type, DisplayName, ParentGuid, IconName);
        }

        public void RemoveTreeNode(string Guid)
        {
            implementation.RemoveTreeNode(Guid);
        }

        public void EditTreeNode(string Guid, string DisplayName)
        {
            implementation.EditTreeNode(Guid, DisplayName );
        }

        /// <summary>
        /// PermissionKeep is sent as a SQL bit; what the procedure does with AccountGuid and that
        /// flag is decided on the server.
        /// </summary>
        public void DropTreeNode(string Guid, string NewParentGuid, string AccountGuid, bool PermissionKeep)
        {
            implementation.DropTreeNode(Guid, NewParentGuid, AccountGuid, PermissionKeep );
        }

        /// <summary>
        /// Result lists each permission flag at most once, or is null when the account has no row
        /// or no matching flags; see the implementation for how the single row is decoded.
        /// </summary>
        public ResourcePermission[] GetPermissionsByUserGuid(string UserGuid)
        {
            return implementation.GetPermissionsByUserGuid(UserGuid );
        }

        public DataTable GetSystemNodeTable()
        {
            return implementation.GetSystemNodeTable(); 
        }
   
        public DataTable GetDirectChildGuidListbyParentGuidUserGuid(string ParentGuid, string UserGuid, ResourcePermission Permission)
        {
            return implementation.GetDirectChildGuidListbyParentGuidUserGuid(ParentGuid, UserGuid, Permission );
        }

        public DataTable GetProductInfobyGuid(string Guid)
        {
            return implementation.GetProductInfobyGuid(Guid); 
        }

        public DataTable GetProductInfoGuidListTableByByUserGuidAndPermission(string UserGuid, ResourcePermission Permission, NodeFilterType filtertype)
        {
            return implementation.GetProductInfoGuidListTableByByUserGuidAndPermission(UserGuid, Permission, filtertype);
        }

        public DataTable GetProductInfoGuidListTableByByUserGuidAndPermissionWidget(string UserGuid)
        {
            return implementation.GetProductInfoGuidListTableByByUserGuidAndPermissionWidget(UserGuid);
        }

        public DataTable GetProductTree(NodeFilterType filtertype)
        {
            return implementation.GetProductTree(filtertype); 
        }
  
        public DataTable GetProductTreebyGuid(string Guid)
        {
            return implementation.GetProductTreebyGuid(Guid); 
        }

        public DataTable GetSingleProductTreebyGuid(string UserGuid, string Guid)
        {
            return implementation.GetSingleProductTreebyGuid(UserGuid, Guid );
        }

        /// <summary>
        /// Returns null without querying when UserGuid is null; the same null short-circuit applies
        /// to GetUniqueProductbyUserGuid, GetSearchProductInfoUserGuid, GetSingleProductTreebyGuid
        /// and GetUniqueProductbyGuid.
        /// </summary>
        public DataTable GetProductTreeRootNodebyUserGuid(string UserGuid)
        {
            return implementation.GetProductTreeRootNodebyUserGuid(UserGuid);
        }

        /// <summary>
        /// LeftIndex and RightIndex are sent as 64-bit integers with no range check here; the
        /// procedure decides how they bound the result.
        /// </summary>
        public DataTable GetUniqueProductbyUserGuid(string UserGuid, long LeftIndex, long RightIndex)
        {
            return implementation.GetUniqueProductbyUserGuid(UserGuid, LeftIndex, RightIndex );

        }

        public DataTable GetSearchProductInfoUserGuid(string UserGuid, string FolderID)
        {
            return implementation.GetSearchProductInfoUserGuid(UserGuid, FolderID);
        }

        public DataTable GetUniqueProductbyGuid(string UserGuid, string Guid)
        {
            return implementation.GetUniqueProductbyGuid(UserGuid, Guid );
        }

        /// <summary>
        /// Plain row holder for one tree node; GetProductTreeRootNode builds one with ParentGuid
        /// set to an empty string.
        /// </summary>
        public class tb_TreeNodeEntry
        {
            private string guid;
            public string Guid { get { return guid; } set { guid = value; } }
            private TreeEntityType type;
            public TreeEntityType Type { get { return type; } set { type = value; } }
            private string displayname;
            public string DisplayName { get { return displayname; } set { displayname = value; } }
            private string parentguid;
            public string ParentGuid { get { return parentguid; } set { parentguid = value; } }
            private string iconname;
            public string IconName { get { return iconname; } set { iconname = value; } }

            public tb_TreeNodeEntry(string guid, TreeEntityType type, string displayname, string parentguid, string iconname)
            {
                this.guid = guid;
                this.type = type;
                this.displayname = displayname;
                this.parentguid = parentguid;
                this.iconname = iconname;
            }

        };

        /// <summary>
        /// Plain row holder pairing an account and a resource with a permission value, matching the
        /// columns of tb_AccountResourceRelation.
        /// </summary>
        public class tb_AccountResourceRelationEntry
        {
            private string accountguid;
            public string AccountGuid { get { return accountguid; } set { accountguid = value; } }
            private string resourceguid;
            public string ResourceGuid { get { return resourceguid; } set { resourceguid = value; } }
            private ResourcePermission permission;
            public ResourcePermission Permission { get { return permission; } set { permission = value; } }

            public tb_AccountResourceRelationEntry(string accountguid, string resourceguid, ResourcePermission permission)
            {
                this.accountguid = accountguid;
                this.resourceguid = resourceguid;
                this.permission = permission;
            }


        };


        /// <summary>
        /// All members are explicit interface implementations, so they can be reached only through
        /// an ACLImplementationInterface reference, which is how the outer class stores it. No
        /// connection is kept between calls. The only state shared across methods is
        /// ConnectionString and m_Timeout, both set through the interface before use.
        /// </summary>
        private class ACLDatabaseProvider : ACLImplementationInterface
        {

            /// <summary>
            /// Set by Initial; null until then, and each method opens a new SqlConnection from this
            /// text.
            /// </summary>
            private string ConnectionString;
            /// <summary>
            /// Seconds copied into CommandTimeout by most methods here; the widget query and the
            /// root-node query do not all use it, see those methods.
            /// </summary>
            private int m_Timeout;
            private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(ACLDatabaseProvider));



            void ACLImplementationInterface.SetTimeout(int Timeout)
            {
                m_Timeout = Timeout;
            }


            /// <summary>
            /// Runs once per process before the first instance is created;
            /// XmlConfigurator.Configure() with no arguments loads log4net settings from the
            /// application's configuration file.
            /// </summary>
            static ACLDatabaseProvider()
            {

                XmlConfigurator.Configure();

            }

            public ACLDatabaseProvider()
            {


            }

            /// <summary>
            /// Only stores the string; always returns true.
            /// </summary>
            bool ACLImplementationInterface.Initial(string initialstring)
            {
                ConnectionString = initialstring;
                return true;
            }

            /// <summary>
            /// Reads only the first column of each row as a string. It gathers the values in a
            /// StringCollection and then copies them into an array sized exactly to the row count.
            /// </summary>
            string[] ACLImplementationInterface.GetGuidListByUserGuidAndPermission(string UserGuid, ResourcePermission Permission)
            {
                string[] list = null;
                using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
                {
                    StringCollection childselect = new StringCollection();

                    using (SqlCommand comm = new SqlCommand("sp_aclQueryAccessGuidListbyUserGuid", conn))
                    {
                        comm.CommandTimeout = m_Timeout;
                        comm.CommandType = CommandType.StoredProcedure;
                        SqlParameter parms;
                        parms = new SqlParameter("@strUserGuid", SqlDbType.VarChar);
                        parms.Direction = ParameterDirection.Input;
                        parms.Value = UserGuid;
                        comm.Parameters.Add(parms);
                        parms = new SqlParameter("@iPermission", SqlDbType.Int);
                        parms.Direction = ParameterDirection.Input;
                        // The enum value is boxed into an Int parameter, so the procedure receives
                        // the flag combination's numeric value.
                        parms.Value = Permission;
                        comm.Parameters.Add(parms);
                        // Opened explicitly because ExecuteReader needs an open connection, unlike
                        // SqlDataAdapter.Fill used by the table-returning methods.
                        conn.Open();
                        SqlDataReader rs = comm.ExecuteReader();

                        while (rs.Read())
                        {
                            childselect.Add((string)rs[0]);
                        }

                        // Zero rows leave list null instead of creating a zero-length array.
                        if (childselect.Count > 0)
                        {
                            list = new string[childselect.Count];
                            childselect.CopyTo(list, 0);
                        }
                        rs.Close();
                    }
                }

                return list;
            }


            /// <summary>
            /// No conn.Open here: SqlDataAdapter.Fill opens a closed connection itself and closes
            /// it again when done. The result is the first result set, loaded as the table named
            /// tb_TreeNode inside a DataSet named TreeDataSet.
            /// </summary>
            DataTable ACLImplementationInterface.GetDetailedGuidListTableByByUserGuidAndPermission(string UserGuid, ResourcePermission Permission)
            {
                DataTable resultTable = null;
                using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("sp_aclQueryDetailedAccessGuidListbyUserGuid", conn))
                    {
                        comm.CommandTimeout = m_Timeout;
                        comm.CommandType = CommandType.StoredProcedure;
                        SqlParameter parms;
                        parms = new SqlParameter("@strUserGuid", SqlDbType.VarChar);
                        parms.Direction = ParameterDirection.Input;
                        parms.Value = UserGuid;
                        comm.Parameters.Add(parms);
                        parms = new SqlParameter("@iPermission", SqlDbType.Int);
                        parms.Direction = ParameterDirection.Input;
                        parms.Value = Permission;
                        comm.Parameters.Add(parms);

                        using (SqlDataAdapter myDA = new SqlDataAdapter(comm))
                        {
                            DataSet dstable = new DataSet("TreeDataSet");
                            myDA.Fill(dstable, "tb_TreeNode");
                            resultTable = dstable.Tables["tb_TreeNode"];
                        }
                    }
                }
                return resultTable;

            }

            DataTable ACLImplementationInterface.GetDetailedChildGuidListTableByParentGuidUserGuid(string UserGuid, string ParentGuid)
            {
                DataTable resultTable = null;
                using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("sp_aclQueryDetailedChildGuidListbyParentGuidUserGuid", conn))
                    {
                        comm.CommandTimeout = m_Timeout;
                        comm.CommandType = CommandType.StoredProcedure;
                        SqlParameter uParm = new SqlParameter("@UserGuid", SqlDbType.VarChar);
                        uParm.Direction = ParameterDirection.Input;
                        uParm.Value = UserGuid;
                        SqlParameter pParm = new SqlParameter("@ParentGuid", SqlDbType.VarChar);
                        pParm.Direction = ParameterDirection.Input;
                        pParm.Value = ParentGuid;
                        comm.Parameters.Add(uParm);
                        comm.Parameters.Add(pParm);

                        using (SqlDataAdapter myDA = new SqlDataAdapter(comm))
                        {
                            DataSet dstable = new DataSet();
                            myDA.Fill(dstable, "tb_EntityInfo");
                            resultTable = dstable.Tables["tb_EntityInfo"];
                        }
                    }
                }
                return resultTable;
            }

            /// <summary>
            /// Guid columns go as Char and names as NVarChar, so non-ASCII display and icon names
            /// keep their characters; type is sent as the enum's integer value.
            /// </summary>
            void ACLImplementationInterface.InsertTreeNode(string Guid, TreeEntityType type, string DisplayName, string ParentGuid, string IconName)
            {
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("sp_ACL_DM_InsertTreeNode", conn))
                    {
                        comm.CommandTimeout = m_Timeout;
                        comm.CommandType = CommandType.StoredProcedure;

                        comm.Connection = conn;
                        SqlParameter guidparam = new SqlParameter("@Guid", SqlDbType.Char);
                        guidparam.Value = Guid;
                        SqlParameter typeparam = new SqlParameter("@Type", SqlDbType.Int);
                        typeparam.Value = type;
                        SqlParameter displayparam = new SqlParameter("@DisplayName", SqlDbType.NVarChar);
                        displayparam.Value = DisplayName;
                        SqlParameter parentparam = new SqlParameter("@ParentGuid", SqlDbType.Char);
                        parentparam.Value = ParentGuid;
                        SqlParameter iconparam = new SqlParameter("@IconName", SqlDbType.NVarChar);
                        iconparam.Value = IconName;
                        comm.Parameters.Add(guidparam);
                        comm.Parameters.Add(typeparam);
                        comm.Parameters.Add(displayparam);
                        comm.Parameters.Add(parentparam);
                        comm.Parameters.Add(iconparam);
                        // ExecuteNonQuery needs the connection open; the using blocks close it
                        // even if the procedure raises an error.
                        conn.Open();
                        comm.ExecuteNonQuery();
                    }
                }
            }

            /// <summary>
            /// Deletes by node Guid only; whether children or permission rows are removed too
            /// depends on the procedure.
            /// </summary>
            void ACLImplementationInterface.RemoveTreeNode(string Guid)
            {
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("sp_aclDeleteTreeNode", conn))
                    {
                        comm.CommandTimeout = m_Timeout;
                        comm.CommandType = CommandType.StoredProcedure;
                        SqlParameter guidparm = new SqlParameter("@Guid", SqlDbType.Char);
                        guidparm.Value = Guid;
                        comm.Parameters.Add(guidparm);
                        conn.Open();
                        comm.ExecuteNonQuery();
                    }
                }

            }

            /// <summary>
            /// Changes only the display name; the parent and icon stay as stored.
            /// </summary>
            void ACLImplementationInterface.EditTreeNode(string Guid, string DisplayName)
            {
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("sp_aclEditTreeNode", conn))
                    {
                        comm.CommandTimeout = m_Timeout;
                        comm.CommandType = CommandType.StoredProcedure;
                        SqlParameter guidparm = new SqlParameter("@Guid", SqlDbType.Char);
                        guidparm.Value = Guid;
                        SqlParameter dispplayparam = new SqlParameter("@DisplayName", SqlDbType.NVarChar);
                        dispplayparam.Value = DisplayName;
                        comm.Parameters.Add(guidparm);
                        comm.Parameters.Add(dispplayparam);
                        conn.Open();
                        comm.ExecuteNonQuery();
                    }
                }
            }

            /// <summary>
            /// Moves a node under NewParentGuid. Opening the connection before the parameters are
            /// built makes no difference, because nothing is sent until ExecuteNonQuery.
            /// </summary>
            void ACLImplementationInterface.DropTreeNode(string Guid, string NewParentGuid, string AccountGuid, bool PermissionKeep)
            {
                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("sp_aclDropTreeNode", conn))
                    {
                        comm.CommandTimeout = m_Timeout;
                        comm.CommandType = CommandType.StoredProcedure;
                        conn.Open();
                        SqlParameter Guidparm = new SqlParameter("@Guid", SqlDbType.Char);
                        Guidparm.Value = Guid;
                        SqlParameter newparentguidparm = new SqlParameter("@NewParentGuid", SqlDbType.Char);
                        newparentguidparm.Value = NewParentGuid;
                        SqlParameter accountguidparam = new SqlParameter("@AccountGuid", SqlDbType.Char);
                        accountguidparam.Value = AccountGuid;
                        SqlParameter permissionkeepparam = new SqlParameter("@PermissionKeep", SqlDbType.Bit);
                        permissionkeepparam.Value = PermissionKeep;
                        comm.Parameters.Add(Guidparm);
                        comm.Parameters.Add(newparentguidparm);
                        comm.Parameters.Add(accountguidparam);
                        comm.Parameters.Add(permissionkeepparam);
                        comm.ExecuteNonQuery();
                    }

                }
            }

            /// <summary>
            /// The inline query takes TOP 1 row for the account, so at most one Permission value is
            /// decoded. Its flags are tested in the fixed order Generate, Edit, View, Enable and
            /// Delete, and each flag whose bits are all present is added once. For a stored value
            /// made up of exactly the Edit and View bits the result is {Edit, View}. The result is
            /// null when there is no row or no flag matches.
            /// </summary>
            ResourcePermission[] ACLImplementationInterface.GetPermissionsByUserGuid(string UserGuid)
            {
                ResourcePermission[] list = null;
                using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand())
                    {
                        comm.CommandTimeout = m_Timeout;
                        // WITH(NOLOCK) reads without taking shared locks. It can therefore return
                        // a row from a transaction that has not committed yet, such as one inside
                        // UpdateUserResourcePermission.
                        comm.CommandText = "SELECT TOP 1 Permission FROM tb_AccountResourceRelation WITH(NOLOCK) WHERE AccountGuid=@AccountGuid";
                        comm.Connection = conn;
                        SqlParameter accountparam = new SqlParameter("@AccountGuid", SqlDbType.Char);
                        accountparam.Value = UserGuid;
                        comm.Parameters.Add(accountparam);
                        conn.Open();
                        SqlDataReader rs = comm.ExecuteReader();
                        System.Collections.ArrayList templist = new System.Collections.ArrayList();
                        while (rs.Read())
                        {
                            // The same bitwise test repeats for each flag: (value & flag) == flag
                            // is true only when every bit of that flag is set in the stored value.
                            if (((ResourcePermission)rs["Permission"] & ResourcePermission.Generate) == ResourcePermission.Generate)
                            {
                                if (!templist.Contains(ResourcePermission.Generate)) templist.Add(ResourcePermission.Generate);
                            }
                            if (((ResourcePermission)rs["Permission"] & ResourcePermission.Edit) == ResourcePermission.Edit)
                            {
                                if (!templist.Contains(ResourcePermission.Edit)) templist.Add(ResourcePermission.Edit);
                            }
                            if (((ResourcePermission)rs["Permission"] & ResourcePermission.View) == ResourcePermission.View)
                            {
                                if (!templist.Contains(ResourcePermission.View)) templist.Add(ResourcePermission.View);
                            }
                            if (((ResourcePermission)rs["Permission"] & ResourcePermission.Enable) == ResourcePermission.Enable)
                            {
                                if (!templist.Contains(ResourcePermission.Enable)) templist.Add(ResourcePermission.Enable);
                            }
                            if (((ResourcePermission)rs["Permission"] & ResourcePermission.Delete) == ResourcePermission.Delete)
                            {
                                if (!templist.Contains(ResourcePermission.Delete)) templist.Add(ResourcePermission.Delete);
                            }
                            // Five is the number of distinct flags tested above, so once all are
                            // collected no further row could add anything.
                            if (5 == templist.Count) break;

                        }
                        if (templist.Count > 0)
                        {
                            list = new ResourcePermission[templist.Count];
                            templist.CopyTo(list);
                        }
                    }
                }

                return list;
            }

            /// <summary>
            /// Takes no parameters and returns the procedure's first result set as the table
            /// tb_SystemNode.
            /// </summary>
            DataTable ACLImplementationInterface.GetSystemNodeTable()
            {
                DataTable resultTable = null;
                using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
                {
                    using (SqlCommand comm = new SqlCommand("sp_aclQuerySystemNodeTable", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        comm.CommandTimeout = m_Timeout;
                        using (SqlDataAdapter myDA = new SqlDataAdapter(comm))
                        {
                            DataSet dstable = new DataSet();
                            myDA.Fill(dstable, "tb_SystemNode");
                            resultTable = dstable.Tables["tb_SystemNode"];
                        }
                    }
                }
                return resultTable;
            }

            /// <summary>
            /// The PerformanceLogger is created before the connection opens and disposed after the
            /// adapter finishes, so its scope spans the whole database round trip.
            /// </summary>
            DataTable ACLImplementationInterface.GetDirectChildGuidListbyParentGuidUserGuid(string ParentGuid, string UserGuid, ResourcePermission Permission)
            {
                DataTable resultTable = null;

                using (new PerformanceLogger("GetDirectChildGuidListbyParentGuidUserGuid"))
                {
                    using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
                    {

                        using (SqlCommand comm = new SqlCommand("sp_aclQueryDirectChildGuidListbyParentGuidUserGuid", conn))
                        {
                            comm.CommandType = CommandType.StoredProcedure;
                            comm.CommandTimeout = m_Timeout;
                            SqlParameter pParm = new SqlParameter("@ParentGuid", SqlDbType.VarChar);
                            pParm.Direction = ParameterDirection.Input;
                            pParm.Value = ParentGuid;
                            SqlParameter uParm = new SqlParameter("@UserGuid", SqlDbType.VarChar);
                            uParm.Direction = ParameterDirection.Input;
                            uParm.Value = UserGuid;
                            SqlParameter permissionParm = new SqlParameter("@Permission", SqlDbType.Int);
                            permissionParm.Direction = ParameterDirection.Input;
                            permissionParm.Value = Permission;
                            // Parameters are added in the order ParentGuid, UserGuid, Permission.
                            // Because the command type is StoredProcedure, SqlClient binds them by
                            // name, not by position.
                            comm.Parameters.Add(pParm);
                            comm.Parameters.Add(uParm);
                            comm.Parameters.Add(permissionParm);

                            using (SqlDataAdapter myDA = new SqlDataAdapter(comm))
                            {
                                DataSet dstable = new DataSet("TreeDataSet");
                                myDA.Fill(dstable, "tb_TreeNode");
                                resultTable = dstable.Tables["tb_TreeNode"];
                            }
                        }
                    }
                }
                return resultTable;

            }


            /// <summary>
            /// Fill without a table name loads the first result set under the default name, and
            /// Tables[0] picks it up regardless of that name.
            /// </summary>
            DataTable ACLImplementationInterface.GetProductInfobyGuid(string Guid)
            {
                DataTable resultTable = null;
                using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
                {

                    using (SqlCommand comm = new SqlCommand("sp_aclQueryProductInfobyGuid", conn))
                    {
                        comm.CommandType = CommandType.StoredProcedure;
                        comm.CommandTimeout = m_Timeout;

                        SqlParameter gParm = new SqlParameter("@Guid", SqlDbType.Char);
                        gParm.Value = Guid;
                        comm.Parameters.Add(gParm);

                        using (SqlDataAdapter myDA = new SqlDataAdapter(comm))
                        {
                            DataSet dstable = new DataSet();
                            myDA.Fill(dstable);
                            resultTable = dstable.Tables[0];
                        }
                    }
                }
                return resultTable;


            }

            DataTable ACLImplementationInterface.GetProductTree(NodeFilterType filtertype)
            {

                DataTable resultTable = null;

                using (new PerformanceLogger("GetProductTree"))
                {
                    using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
                    {
                        using (SqlCommand comm = new SqlCommand("sp_aclQueryProductTree", conn))
                        {
                            comm.CommandType = CommandType.StoredProcedure;
                            comm.CommandTimeout = m_Timeout;
                            SqlParameter gParm = new SqlParameter("@iFilterType", SqlDbType.Int);
                            gParm.Direction = ParameterDirection.Input;
                            gParm.Value = filtertype;
                            comm.Parameters.Add(gParm);

                            using (SqlDataAdapter myDA = new SqlDataAdapter(comm))
                            {
                                DataTable dstable = new DataTable();
                                myDA.Fill(dstable);
                                resultTable = dstable;
                            }

                        }
                    }
                }
                
                return resultTable;
            }

            /// <summary>
            /// Same single-table pattern as GetProductTree, keyed by a node Guid sent as Char.
            /// </summary>
            DataTable ACLImplementationInterface.GetProductTreebyGuid(string Guid)
            {
                DataTable resultTable = null;

                using (new PerformanceLogger("GetProductTreebyGuid"))
                {

                    using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
                    {

                        using (SqlCommand comm = new SqlCommand("sp_aclQueryProductTreebyGuid", conn))
                        {
                            comm.CommandType = CommandType.StoredProcedure;
                            comm.CommandTimeout = m_Timeout;

                            SqlParameter gParm = new SqlParameter("@Guid", SqlDbType.Char);
                            gParm.Value = Guid;
                            comm.Parameters.Add(gParm);

                            using (SqlDataAdapter myDA = new SqlDataAdapter(comm))
                            {
                                DataTable dstable = new DataTable();
                                myDA.Fill(dstable);
                                resultTable = dstable;
                            }
                        }
                    }
                }


                return resultTable;
            }

            /// <summary>
            /// When either argument is null no query runs and null is returned. The
            /// PerformanceLogger scope is still created and disposed in that case.
            /// </summary>
            DataTable ACLImplementationInterface.GetSingleProductTreebyGuid(string UserGuid, string Guid)
            {
                DataTable resultTable = null;
                using (new PerformanceLogger("GetSingleProductTreebyGuid"))
                {

                    if ((null != UserGuid) && (null != Guid))
                    {

                        using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
                        {

                            using (SqlCommand comm = new SqlCommand("sp_aclQuerySingleProductTreebyGuid", conn))
                            {
                                comm.CommandType = CommandType.StoredProcedure;
                                comm.CommandTimeout = m_Timeout;

                                SqlParameter uParm = new SqlParameter("@UserGuid", SqlDbType.Char);
                                uParm.Value = UserGuid;
                                comm.Parameters.Add(uParm);

                                SqlParameter gParm = new SqlParameter("@Guid", SqlDbType.Char);
                                gParm.Value = Guid;
                                comm.Parameters.Add(gParm);

                                using (SqlDataAdapter myDA = new SqlDataAdapter(comm))
                                {
                                    DataTable dstable = new DataTable();
                                    myDA.Fill(dstable);
                                    resultTable = dstable;
                                }
                            }
                        }
                    }
                }
                return resultTable;
            }

            /// <summary>
            /// A null UserGuid skips the query and yields null; otherwise the result is a
            /// DataTable, possibly with zero rows.
            /// </summary>
            DataTable ACLImplementationInterface.GetProductTreeRootNodebyUserGuid(string UserGuid)
            {
                DataTable resultTable = null;
                using (new PerformanceLogger("GetProductTreeRootNodebyUserGuid"))
                {

                    if (null != UserGuid)
                    {

                        using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
                        {

                            using (SqlCommand comm = new SqlCommand("sp_aclQueryProductTreeRootNodebyUserGuid", conn))
                            {
                                comm.CommandType = CommandType.StoredProcedure;
                                comm.CommandTimeout = m_Timeout;

                                SqlParameter uParm = new SqlParameter("@UserGuid", SqlDbType.Char);
                                uParm.Value = UserGuid;
                                comm.Parameters.Add(uParm);

                                using (SqlDataAdapter myDA = new SqlDataAdapter(comm))
                                {
                                    DataTable dstable = new DataTable();
                                    myDA.Fill(dstable);
                                    resultTable = dstable;
                                }
                            }
                        }
                    }
                }
                return resultTable;
            }

            /// <summary>
            /// Both index bounds are sent as BigInt exactly as given; only UserGuid is checked for
            /// null.
            /// </summary>
            DataTable ACLImplementationInterface.GetUniqueProductbyUserGuid(string UserGuid, long LeftIndex, long RightIndex)
            {
                DataTable resultTable = null;
                using (new PerformanceLogger("GetUniqueProductbyUserGuid"))
                {

                    if (null != UserGuid)
                    {

                        using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
                        {

                            using (SqlCommand comm = new SqlCommand("sp_aclQueryUniqueProductbyUserGuid", conn))
                            {
                                comm.CommandType = CommandType.StoredProcedure;
                                comm.CommandTimeout = m_Timeout;

                                SqlParameter uParm = new SqlParameter("@UserGuid", SqlDbType.Char);
                                uParm.Value = UserGuid;
                                comm.Parameters.Add(uParm);

                                SqlParameter lParm = new SqlParameter("@LeftIndex", SqlDbType.BigInt);
                                lParm.Value = LeftIndex;
                                comm.Parameters.Add(lParm);

                                SqlParameter rParm = new SqlParameter("@RightIndex", SqlDbType.BigInt);
                                rParm.Value = RightIndex;
                                comm.Parameters.Add(rParm);

                                using (SqlDataAdapter myDA = new SqlDataAdapter(comm))
                                {
                                    DataTable dstable = new DataTable();
                                    myDA.Fill(dstable);
                                    resultTable = dstable;
                                }
                            }
                        }
                    }
                }
                return resultTable;

            }

            DataTable ACLImplementationInterface.GetSearchProductInfoUserGuid(string UserGuid, string FolderID)
            {
                DataTable resultTable = null;
                using (new PerformanceLogger("sp_aclQuerySearchFolderInfoByGuid"))
                {

                    if (null != UserGuid)
                    {

                        using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
                        {

                            using (SqlCommand comm = new SqlCommand("sp_aclQuerySearchFolderInfoByGuid", conn))
                            {
                                comm.CommandType = CommandType.StoredProcedure;
                                comm.CommandTimeout = m_Timeout;

                                SqlParameter uParm = new SqlParameter("@UserGuid", SqlDbType.Char);
                                uParm.Value = UserGuid;
                                comm.Parameters.Add(uParm);

                                SqlParameter lParm = new SqlParameter("@Guid", SqlDbType.Char);
                                lParm.Value = FolderID;
                                comm.Parameters.Add(lParm);

                                using (SqlDataAdapter myDA = new SqlDataAdapter(comm))
                                {
                                    DataTable dstable = new DataTable();
                                    myDA.Fill(dstable);
                                    resultTable = dstable;
                                }
                            }
                        }
                    }
                }
                return resultTable;
            }

            /// <summary>
            /// Requires both Guids to be non-null; otherwise it returns null without touching the
            /// database.
            /// </summary>
            DataTable ACLImplementationInterface.GetUniqueProductbyGuid(string UserGuid, string Guid)
            {
                DataTable resultTable = null;
                using (new PerformanceLogger("GetUniqueProductbyGuid"))
                {

                    if ((null != UserGuid) && (null != Guid))
                    {

                        using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
                        {


                            using (SqlCommand comm = new SqlCommand("sp_aclQueryUniqueProductbyGuid", conn))
                            {
                                comm.CommandType = CommandType.StoredProcedure;
                                comm.CommandTimeout = m_Timeout;

                                SqlParameter uParm = new SqlParameter("@UserGuid", SqlDbType.Char);
                                uParm.Value = UserGuid;
                                comm.Parameters.Add(uParm);

                                SqlParameter gParm = new SqlParameter("@Guid", SqlDbType.Char);
                                gParm.Value = Guid;
                                comm.Parameters.Add(gParm);

                                using (SqlDataAdapter myDA = new SqlDataAdapter(comm))
                                {
                                    DataTable dstable = new DataTable();
                                    myDA.Fill(dstable);
                                    resultTable = dstable;
                                }
                            }
                        }
                    }
                }
                return resultTable;
            }


            /// <summary>
            /// Queries a table-valued function directly with inline SQL, sorted by DisplayName.
            /// resultTable is created up front, so the method returns an empty table, not null,
            /// when nothing matches. m_Timeout is not applied, so the command keeps SqlCommand's
            /// default of 30 seconds.
            /// </summary>
            DataTable ACLImplementationInterface.GetProductInfoGuidListTableByByUserGuidAndPermissionWidget(string UserGuid)
            {
                // The format string has no placeholders, so string.Format returns the text
                // unchanged; the user Guid travels only as the @UserGuid parameter.
                string cmd = string.Format(@"select * from fn_ACL_GetAccessibleNodesWidget(@UserGuid) order by DisplayName;");
                DataTable resultTable = new DataTable();

                using (SqlConnection conn = new SqlConnection(ConnectionString))
                {
                    // The connection is opened first so that SET ARITHABORT ON and the SELECT run
                    // in the same session. Because the connection is already open, Fill leaves it
                    // open instead of opening a new one, and the session setting applies to the
                    // query.
                    conn.Open();

                    using (SqlDataAdapter adapter = new SqlDataAdapter())
                    using (SqlCommand command = new SqlCommand(cmd, conn))
                    {
                        // This using has no braces, so it covers only the following
                        // ExecuteNonQuery; the command is disposed right after the SET statement
                        // runs.
                        using (SqlCommand cmdFix = new SqlCommand("SET ARITHABORT ON", conn))
                        cmdFix.ExecuteNonQuery();

                        // Fixed length 36 matches the text form of a Guid with hyphens; the value
                        // is passed as a parameter, never spliced into the SQL text.
                        command.Parameters.Add("@UserGuid", SqlDbType.Char, 36).Value = UserGuid;

                        adapter.SelectCommand = command;
                        adapter.Fill(resultTable);
                    }
                }
                return resultTable;
            }

            DataTable ACLImplementationInterface.GetProductInfoGuidListTableByByUserGuidAndPermission(string UserGuid, ResourcePermission Permission, NodeFilterType filtertype)
            {
                DataTable resultTable = null;



                // Logs a readable exec line with the arguments substituted, only for debugging;
                // the statement actually executed below uses typed parameters, not this text.
                m_logger.DebugFormat("[SEGTT-148976] SQL: exec sp_aclQueryDetailedProductInfoAccessGuidListbyUserGuidWthFilter '{0}', {1}, {2}", UserGuid, Permission, filtertype);

                using (new PerformanceLogger("GetProductInfoGuidListTableByByUserGuidAndPermissionWithFilter"))
                {

                    using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
                    {

                        using (SqlCommand comm = new SqlCommand("sp_aclQueryDetailedProductInfoAccessGuidListbyUserGuidWthFilter", conn))
                        {
                            comm.CommandType = CommandType.StoredProcedure;
                            comm.CommandTimeout = m_Timeout;
                            SqlParameter parms;
                            parms = new SqlParameter("@strUserGuid", SqlDbType.VarChar);
                            parms.Direction = ParameterDirection.Input;
                            parms.Value = UserGuid;
                            comm.Parameters.Add(parms);
                            parms = new SqlParameter("@iPermission", SqlDbType.Int);
                            parms.Direction = ParameterDirection.Input;
                            parms.Value = Permission;
                            comm.Parameters.Add(parms);
                            parms = new SqlParameter("@iFilterType", SqlDbType.Int);
                            parms.Direction = ParameterDirection.Input;
                            parms.Value = filtertype;
                            comm.Parameters.Add(parms);

                            using (SqlDataAdapter myDA = new SqlDataAdapter(comm))
                            {
                                DataSet dstable = new DataSet("TreeDataSet");
                                myDA.Fill(dstable, "tb_TreeNode");
                                resultTable = dstable.Tables["tb_TreeNode"];
                            }
                        }
                    }
                }
                return resultTable;


            }


            /// <summary>
            /// Joins tree nodes to system nodes of type 1 with inline SQL. It reads every row and
            /// keeps only the last one, and returns null when no row exists. ParentGuid is filled
            /// with an empty string because the query does not select it.
            /// </summary>
            ACLProvider.tb_TreeNodeEntry ACLImplementationInterface.GetProductTreeRootNode()
            {
                ACLProvider.tb_TreeNodeEntry entry = null;
                using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
                {

                    using (SqlCommand comm = new SqlCommand())
                    {
                        comm.Connection = conn;
                        // Uses the configured timeout but leaves CommandType at its default of
                        // Text, which the inline SELECT needs.
                        comm.CommandTimeout = m_Timeout;

                        comm.CommandText = "select t.guid, t.Type, t.DisplayName, t.IconName from tb_TreeNode t inner join tb_SystemNode s on t.Guid = s.Guid where s.type=1 ";
                        conn.Open();
                        SqlDataReader rs = comm.ExecuteReader();
                        while (rs.Read())
                        {
                            entry = new tb_TreeNodeEntry((string)rs["guid"], (TreeEntityType)rs["Type"], (string)rs["DisplayName"], "", (string)rs["IconName"]);
                        }

                        rs.Close();
                        conn.Close();
                    }

                }
                return entry;
            }




            /// <summary>
            /// The adapter is built before the command type and parameters are set. That order is
            /// fine because the adapter holds the command object itself and only executes it inside
            /// Fill, after everything is configured.
            /// </summary>
            DataTable ACLImplementationInterface.GetMinProductTreeDetailInfoByUserGuid(string UserGuid, ResourcePermission Permission)
            {
                DataTable resultTable = null;

                // Debug trace of the equivalent exec statement with the arguments substituted; it
                // is not executed.
                m_logger.DebugFormat("[SEGTT-148976] SQL: exec sp_aclQueryMinProductTreeListByUser '{0}', {1}", UserGuid, Permission);

                using (new PerformanceLogger("GetMinProductTreeDetailInfoByUserGuid"))
                {
                    using (SqlConnection conn = new System.Data.SqlClient.SqlConnection(ConnectionString))
                    {

                        using (SqlCommand comm = new SqlCommand("sp_aclQueryMinProductTreeListByUser", conn))
                        {
                            using (SqlDataAdapter myDA = new SqlDataAdapter(comm))
                            {
                                comm.CommandType = CommandType.StoredProcedure;
                                comm.CommandTimeout = m_Timeout;

                                {

                                    SqlParameter parms;
                                    parms = new SqlParameter("@strUserGuid", SqlDbType.VarChar);
                                    parms.Direction = ParameterDirection.Input;
                                    parms.Value = UserGuid;
                                    comm.Parameters.Add(parms);
                                    parms = new SqlParameter("@iPermission", SqlDbType.Int);
                                    parms.Direction = ParameterDirection.Input;
                                    parms.Value = Permission;
                                    comm.Parameters.Add(parms);


                                    DataSet dstable = new DataSet("TreeDataSet");
                                    myDA.Fill(dstable, "tb_TreeNode");
                                    resultTable = dstable.Tables["tb_TreeNode"];
                                }
                            }
                        }
                    }
                }

                return resultTable;
            }
        }

        /// <summary>
        /// Translates the tree's node kind into the numeric entity type stored in the temp table.
        /// Any TreeEntityType not listed, including values cast from integers outside the enum,
        /// maps to Product_Root. UpdateUserResourcePermission relies on this for the EntityType
        /// column.
        /// </summary>
        public static eNode_Type MappingTypeFromUIToDM(TreeEntityType treetype)
        {
            switch (treetype)
            {

                case TreeEntityType.Folder:
                    return eNode_Type.Product_Sort;
                case TreeEntityType.Domain:
                    return eNode_Type.Domain;
                case TreeEntityType.Global:
                    return eNode_Type.Global;
                case TreeEntityType.OfficeScan:
                    return eNode_Type.TreeDomain_OSCE;
                case TreeEntityType.CoreDomain:
                    return eNode_Type.TreeDomain_System;
                default:
                    return eNode_Type.Product_Root;


            }
        }

        /// <summary>
        /// Reads the collation of the database named in the connection string. The name is taken
        /// from the text after "Initial Catalog=" up to the next ';' or the end. For "Data Source=x;Initial
        /// Catalog=Db1;" the name is "Db1", with any surrounding double quotes trimmed. The key
        /// must match this exact spelling and case.
        /// </summary>
        private string GetSQLDBCollation(string strConnectionString)
        {
            // Opens a separate connection from the one UpdateUserResourcePermission holds, so this
            // lookup runs outside that transaction.
            string sqlDbCollation = null;
            using (var connection = new SqlConnection(strConnectionString))
            {
                connection.Open();

                var mydbname = "Initial Catalog=";
                var startIndex = strConnectionString.IndexOf(mydbname) + mydbname.Length;
                // If no ';' follows the name, the name runs to the end of the string.
                var endIndex = strConnectionString.IndexOf(';', startIndex);
                if (endIndex < 0) endIndex = strConnectionString.Length;
                var dbName = strConnectionString.Substring(startIndex, endIndex - startIndex).Trim('\"');

                // The database name goes in as a parameter, so quotes or semicolons in it cannot
                // change the query text.
                var getDbCollationQuery = "SELECT DATABASEPROPERTYEX(@DbName, 'Collation')";
                m_logger.Debug(getDbCollationQuery);
                using (var command = new SqlCommand(getDbCollationQuery, connection))
                {
                    command.Parameters.Add("@DbName", SqlDbType.NVarChar, 128).Value = dbName;
                    using (var reader = command.ExecuteReader())
                        while (reader.Read())
                        {
                            // DATABASEPROPERTYEX returns one row, so the loop sets the value once;
                            // with no row the method returns null.
                            sqlDbCollation = (String)reader[0];
                        }
                }
                connection.Close();
            }
            return sqlDbCollation;
        }

        /// <summary>
        /// Replaces all of one account's permission rows. It deletes the account's existing rows,
        /// loads the chosen resources from aclTable into a session temp table, then calls
        /// sp_InsertProductResource to write the new rows. Every step uses conn and tran, because
        /// #TempEntityList exists only in that connection's session. On SqlException it logs and
        /// rethrows, and other exceptions propagate unlogged. In both cases finally closes the
        /// connection, which rolls back the uncommitted transaction.
        /// </summary>
        public void UpdateUserResourcePermission(string strUserGuid, string[] strResourceGuids, int iPermission, string strConnectionString, DataTable aclTable)
        {
            var conn = new SqlConnection(strConnectionString);
            // Stays null until BeginTransaction succeeds; if Open throws, there is no transaction
            // to end.
            SqlTransaction tran = null;

            try
            {
                conn.Open();
                tran = conn.BeginTransaction();

                // 1. Clean up all permissions of the target user.
                using (var comm = new SqlCommand("DELETE FROM tb_AccountResourceRelation WHERE AccountGuid = @AccountGuid ", conn, tran))
                {
                    comm.Parameters.Add("@AccountGuid", System.Data.SqlDbType.Char, 36).Value = strUserGuid;
                    // A fixed 120-second timeout; this method does not use the provider's
                    // configured timeout.
                    comm.CommandTimeout = 120;
                    comm.ExecuteNonQuery();
                }
                // A null or empty resource list commits just the DELETE, leaving the account with
                // no permission rows at all.
                if (strResourceGuids == null || strResourceGuids.Length == 0)
                {
                    tran.Commit();
                    return;
                }
               
                // Taken after the DELETE, so concurrent calls can delete in parallel, but only one
                // at a time per process builds, fills, uses and drops the temp table and commits.
                lock (myLock)
                {
                    string cmd = "";

                        // 2. Create temporary table on remote SQL.
                        cmd = string.Format("CREATE TABLE {0} ({1} CHAR(36) COLLATE {2}, {3} INT, {4} INT, {5} VARCHAR(19))",
                        "#TempEntityList",
                        "Guid", GetSQLDBCollation(strConnectionString),
                        "ProductType",
                        "EntityType",
                        "ProductVersion"
                        );
                    m_logger.Debug(cmd);
                    using (var cmdCreate = new SqlCommand(cmd, conn, tran))
                        cmdCreate.ExecuteNonQuery();
                       
                    // Columns are named exactly like the temp table's, which the bulk-copy name
                    // mappings below depend on.
                    using (var dt = new System.Data.DataTable())
                    {
                        dt.Columns.Add("Guid", typeof(string));
                        dt.Columns.Add("ProductType", typeof(int));
                        dt.Columns.Add("EntityType", typeof(int));
                        dt.Columns.Add("ProductVersion", typeof(string));

                        using (new PerformanceLogger("UpdateUserResourcePermission"))
                        {
                            foreach (var strResourceGuid in strResourceGuids)
                            {
                                // Looks up the resource in the caller's aclTable. A null Guid
                                // becomes an empty string, and single quotes are doubled to keep
                                // the filter literal, so a'b is searched as Guid = 'a''b'. Guids
                                // with no match are skipped without error. Only the first match is
                                // used, and repeated Guids in the input add repeated rows.
                                var rows = aclTable.Select($"Guid = '{(strResourceGuid ?? string.Empty).Replace("'", "''")}'");
                                m_logger.Debug($"strResourceGuid : {strResourceGuid} == rows.Length : {rows.Length}");
                                if (rows.Length == 0) continue;

                                var dr = dt.NewRow();
                                dr["Guid"] = rows[0]["Guid"].ToString();
                                // An empty ProductType, including DBNull, whose ToString is empty,
                                // becomes 0; "3" becomes 3. Non-numeric text makes int.Parse throw
                                // FormatException, which the SqlException handler does not log.
                                dr["ProductType"] = rows[0]["ProductType"].ToString() == string.Empty ? 0 : int.Parse(rows[0]["ProductType"].ToString());
                                // Enum.Parse accepts either a member name or numeric text from the
                                // Type column. For example, "Folder" becomes
                                // TreeEntityType.Folder, then eNode_Type.Product_Sort, which is
                                // stored as its integer value.
                                dr["EntityType"] = (int)MappingTypeFromUIToDM((TreeEntityType)Enum.Parse(typeof(TreeEntityType), rows[0]["Type"].ToString()));
                                // DBNull becomes an empty string here; the value must fit the temp
                                // table's VARCHAR(19) column.
                                dr["ProductVersion"] = rows[0]["ProductVersion"].ToString();
                                dt.Rows.Add(dr);
                            }

                            // 3. Bulk copy from local to remote(SQL).
                            using (var bc = new SqlBulkCopy(conn, SqlBulkCopyOptions.Default, tran))
                            {
                                bc.BatchSize = 5000;
                                bc.BulkCopyTimeout = 60;
                                bc.DestinationTableName = "#TempEntityList";
                                bc.ColumnMappings.Add("Guid", "Guid");
                                bc.ColumnMappings.Add("ProductType", "ProductType");
                                bc.ColumnMappings.Add("EntityType", "EntityType");
                                bc.ColumnMappings.Add("ProductVersion", "ProductVersion");
                                bc.WriteToServer(dt); bc.Close(); 
                            }

                            // 4. Update access right in tb_AccountResourceRelation
                            using (var com = new SqlCommand("sp_InsertProductResource", conn, tran))
                            {
                                com.Parameters.Add("@AccountGuid", SqlDbType.VarChar, 36).Value = strUserGuid;
                                com.Parameters.Add("@Permission", SqlDbType.Int).Value = iPermission;
                                com.CommandType = CommandType.StoredProcedure;
                                com.CommandTimeout = 300;
                                com.ExecuteNonQuery();
                            }


                        }
                    } 
                    // 5. Drop temporary table on remote(SQL).
                    cmd = string.Format("DROP TABLE {0}", "#TempEntityList");
                    using (var cmdDrop = new SqlCommand(cmd, conn, tran))
                        cmdDrop.ExecuteNonQuery();
                    // The DELETE and the new rows become visible together here; before this point
                    // no partial replacement is committed.
                    tran.Commit();
                }
            }
            catch (SqlException e)
            {
                m_logger.ErrorFormat("SqlException={0}", e.Message);
                m_logger.Error(" Update product permission error !.");
                throw;
            }
            finally
            {
                // The connection is closed but never disposed; closing still ends the session,
                // rolling back any open transaction and discarding the temp table if it was not
                // dropped.
                conn.Close();
            }
        }

        /// <summary>
        /// Nested without a modifier, so it is private to ACLProvider, and only types inside
        /// ACLProvider can implement or call it.
        /// </summary>
        interface ACLImplementationInterface
        {
            void SetTimeout(int Timeout);
            bool Initial(string initialstring);
            string[] GetGuidListByUserGuidAndPermission(string UserGuid, ResourcePermission Permission);
            DataTable GetDetailedGuidListTableByByUserGuidAndPermission(string UserGuid, ResourcePermission Permission);
            DataTable GetDetailedChildGuidListTableByParentGuidUserGuid(string UserGuid, string ParentGuid);
            void InsertTreeNode(string Guid, TreeEntityType type, string DisplayName, string ParentGuid, string IconName);
            void RemoveTreeNode(string Guid);
            void EditTreeNode(string Guid, string DisplayName);
            void DropTreeNode(string Guid, string NewParentGuid, string AccountGuid, bool PermissionKeep);
            ResourcePermission[] GetPermissionsByUserGuid(string UserGuid);
            DataTable GetSystemNodeTable();
            DataTable GetDirectChildGuidListbyParentGuidUserGuid(string ParentGuid, string UserGuid, ResourcePermission Permission);
            DataTable GetProductInfobyGuid(string Guid);
            DataTable GetProductTree(NodeFilterType filtertype);
            DataTable GetProductTreebyGuid(string Guid);
            DataTable GetSingleProductTreebyGuid(string UserGuid, string Guid);
            DataTable GetProductTreeRootNodebyUserGuid(string UserGuid);
            DataTable GetUniqueProductbyUserGuid(string UserGuid, long LeftIndex, long RightIndex);
            DataTable GetSearchProductInfoUserGuid(string UserGuid, string FolderID);
            DataTable GetUniqueProductbyGuid(string UserGuid, string Guid);
            DataTable GetProductInfoGuidListTableByByUserGuidAndPermission(string UserGuid, ResourcePermission Permission, NodeFilterType filtertype);
            DataTable GetProductInfoGuidListTableByByUserGuidAndPermissionWidget(string UserGuid);
            /// <summary>
            /// Declared after the others, so the class exposes it through the forwarding methods
            /// placed after this interface.
            /// </summary>
            ACLProvider.tb_TreeNodeEntry GetProductTreeRootNode();
            DataTable GetMinProductTreeDetailInfoByUserGuid(string UserGuid, ResourcePermission Permission);
        }

        /// <summary>
        /// Returns null when no system node of type 1 exists; otherwise returns the last matching
        /// node read.
        /// </summary>
        public ACLProvider.tb_TreeNodeEntry GetProductTreeRootNode()
        {
            return implementation.GetProductTreeRootNode();
        }

        /// <summary>
        /// Returns the procedure's first result set as tb_TreeNode.
        /// </summary>
        public DataTable GetMinProductTreeDetailInfoByUserGuid(string UserGuid, ResourcePermission Permission)
        {
            return implementation.GetMinProductTreeDetailInfoByUserGuid(UserGuid, Permission);
        }
    }



}
