/*
 * Loads log-aggregation rules and their product, scope and log-setting child rows from four SQL
 * tables into one DataSet, edits them in memory, and writes the edits back through per-table
 * adapters. InitData must run first: it builds the connection, prepares the two shared commands
 * and fills every table, and all other members read the shared _policy and _adapters state it
 * leaves. Add, Copy, Delete and Modify change rows while keeping the Priority column contiguous,
 * and call Cancel on any failure; Save then pushes and accepts the pending changes. Get rebuilds a
 * rule object from the rows, GetMatch and GetPage rank or page rules by Priority, and Notify sends
 * a change message to a process whose listen port is read from the database.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Xml.XPath;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using AlmeZo.CALLEDOR.Utilities.IPC;
using AlmeZo.CALLEDOR.Utilities.WebUtilities;

namespace AlmeZo.CALLEDOR.Utilities.LogAggregateModule
{
    /// <summary>
    /// Exposed to COM under a fixed GUID and ProgId; ClassInterfaceType.None generates no class
    /// interface, so COM clients reach the object only through the interfaces it implements, such
    /// as ILogAggregatePolicy.
    /// </summary>
    [
        ComVisible(true),
        Guid("E1788AD4-7DCA-45ce-AF76-A2E86B11397B"),
        ProgId("LogAggregateModule.LogAggregatePolicy"),
        ClassInterface(ClassInterfaceType.None)
    ]
    [Serializable]
    public class LogAggregatePolicy : ILogAggregatePolicy
    {
        /// <summary>
        /// Message codes written as a UInt16 at the head of the IPC payload that Notify builds.
        /// </summary>
        private enum ipcMsgType
        {
            SC_TRIGGER_DEPLOY_LOG_POLICY_REQUEST = 0x0731,

            SC_TRIGGER_LOG_POLICY_CHANGED_REQUEST = 0x0733
        };

        /// <summary>
        /// Order matters: the parent table comes first so that _LoadData creates it before
        /// relations to it are added, and Save and Refresh handle parent rows before child rows;
        /// Cancel walks the array backwards so that child tables are rolled back before the parent.
        /// </summary>
        private static string[] _tables = new string[]
            {
                "tb_LogAggregatePolicy",
                "tb_LogAggregateTargetProduct",
                "tb_LogAggregateTargetScope",
                "tb_LogAggregateRuleSetting"
            };
            
        /// <summary>
        /// In-memory copy of all four tables; every read and edit works on it, and nothing reaches
        /// the database until Save.
        /// </summary>
        private DataSet _policy = new DataSet();
        
        /// <summary>
        /// Assigned by InitData and shared by every adapter and both prepared commands.
        /// </summary>
        private SqlConnection _conn = null;
        /// <summary>
        /// Scalar query used by _GetCmdProcPort; its connection is attached in _InitStaticCmd, not
        /// here.
        /// </summary>
        private SqlCommand    _cmdGetCmdProcPort = new SqlCommand("SELECT PI_ListenPort FROM tb_ProcessInfo WHERE PI_Name = 'ID_CMD_PROCESSOR'");
        private SqlCommand    _cmdGetMatch = new SqlCommand("sp_IsEntityParentOrSelf");
        
        private const int     m_bufferSize = 256;
        /// <summary>
        /// One adapter per table name, created in _LoadData and reused by Refresh and Save so they
        /// run the same SELECT used to fill the table.
        /// </summary>
        private Dictionary<string, SqlDataAdapter> _adapters = null;
        
        /// <summary>
        /// ProductType value that GetMatch accepts for any requested product type, in addition to
        /// the exact type.
        /// </summary>
        public const int      ALL_PRODUCT_ID = 0;
     
        public LogAggregatePolicy()
        {
        }
        #region Utilities
        /// <summary>
        /// Builds the connection string in three steps: it reads a home directory from the
        /// registry, takes the Name, ID and Password attributes of the first /DataSource/Source
        /// element in DataSource.xml there, and then reads the ODBC data-source registry entry
        /// named by Name for the database, the server and the trusted-connection flag.
        /// </summary>
        private string _GetCALLEDOROdbcConnStr()
        {
            string serverHomeDir;
            // Open DataSource.xml
            serverHomeDir = (string)Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\AlmeZo\\TVCS", "HomeDirectory", "");
            // XPathDocument throws if the file cannot be opened, so InitData fails before any
            // connection is made.
            XPathDocument doc = new XPathDocument(serverHomeDir + "\\DataSource.xml");
            XPathNavigator nav = doc.CreateNavigator();
            // SelectSingleNode returns null when no Source element exists, and the GetAttribute
            // calls below then throw NullReferenceException.
            nav = nav.SelectSingleNode("/DataSource/Source");

            // Get Decrypted Password
            EncryptDecrypt encrypt = new EncryptDecrypt();
            string name = nav.GetAttribute("Name", "");
            string ID = nav.GetAttribute("ID", "");
            // The Password attribute is stored encrypted and goes through NewDecryptStr before it
            // is used for a SQL login.
            string pw = encrypt.NewDecryptStr(nav.GetAttribute("Password", ""));

            // Open Registry for this ODBC(CALLEDOR) entry
            string entryi = "HKEY_LOCAL_MACHINE\\SOFTWARE\\ODBC\\ODBC.INI\\" + name;

            // Get Database Name, Server Name and Security Type
            string dbName = (string)Registry.GetValue(entryi, "Database", "");
            string serverName = (string)Registry.GetValue(entryi, "Server", "");
            // Only the exact string "Yes" selects integrated security; a missing value takes the
            // default "" and, like any other text, selects a SQL login with the ID and password
            // from the XML.
            int security = ((string)Registry.GetValue(entryi, "Trusted_Connection", "") == "Yes") ? 1 : 0;

            // Build SQL connection string
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = serverName;
            builder.InitialCatalog = dbName;

            // With integrated security the ID and password read from the XML are not placed in the
            // string.
            if (security != 0)
            {
                builder.IntegratedSecurity = true;
            }                   
            else
            {
                builder.UserID = ID;
                builder.Password = pw;
                builder.IntegratedSecurity = false;
            }
            // With PersistSecurityInfo false, the connection's ConnectionString property no longer
            // holds the password once the connection has been opened.
            builder.PersistSecurityInfo = false;
            return builder.ConnectionString;        
        }

        /// <summary>
        /// Opens the shared connection only for this query and closes it in finally, so the
        /// connection must be closed on entry; if no process row matches, ExecuteScalar returns
        /// null and the int cast throws.
        /// </summary>
        private int _GetCmdProcPort()
        {
            int nPort = 0;

            try
            {
                _cmdGetCmdProcPort.Connection.Open();
                nPort = (int)_cmdGetCmdProcPort.ExecuteScalar();
            }
            finally
            {
                _cmdGetCmdProcPort.Connection.Close();
            }

            return nPort;
        }

        /// <summary>
        /// Must run after _conn is set and before _LoadData or any query; it binds both commands to
        /// the one connection and declares the procedure's parameters once so GetMatch only has to
        /// fill in values.
        /// </summary>
        private void _InitStaticCmd()
        {
            _cmdGetCmdProcPort.Connection = _conn;
            _cmdGetCmdProcPort.Prepare();
            _cmdGetMatch.Connection = _conn;
            _cmdGetMatch.CommandType = CommandType.StoredProcedure;
            SqlParameterCollection parameters = _cmdGetMatch.Parameters;
            // Both GUIDs are passed as 36-character text, the length of a hyphenated GUID string.
            parameters.Add("@ParentGuid", SqlDbType.VarChar, 36);
            parameters.Add("@Guid", SqlDbType.VarChar, 36);
            parameters.Add("@Result", SqlDbType.Bit);
            // @Result is an output bit that GetMatch reads after each ExecuteNonQuery.
            parameters["@Result"].Direction = ParameterDirection.Output;
            _cmdGetMatch.Prepare();
        }

        /// <summary>
        /// For each table in array order it creates a SELECT * adapter, loads the source schema
        /// (columns and keys) into _policy, links child tables to the parent through RuleID, and
        /// then fills the rows.
        /// </summary>
        private void _LoadData()
        {
            try
            {
                _adapters = new Dictionary<string, SqlDataAdapter>(_tables.Length);
                for ( int i=0; i<_tables.Length; i++ )
                {
                    // The adapter keeps this SELECT so that Refresh can refill the table and the
                    // command builder in Save can derive write statements from it.
                    _adapters[_tables[i]] = new SqlDataAdapter( new SqlCommand(string.Format("SELECT * FROM {0}", _tables[i]),_conn) );
                    // Fill schema
                    _adapters[_tables[i]].FillSchema(this._policy, SchemaType.Source, _tables[i]);
                    // Join with tb_LogAggregatePolicy Relation 
                    if(_tables[i] != "tb_LogAggregatePolicy")
                    {
                        // Adding a relation by columns also creates constraints: the parent RuleID
                        // becomes unique and each child RuleID must match a parent row. Because of
                        // this, _CloneRuleSubProperties only adds children after their parent, and
                        // a duplicate RuleID makes Add throw. A second InitData on the same
                        // instance repeats these relation names, and adding them throws.
                        this._policy.Relations.Add(
                            string.Format("tb_LogAggregatePolicy_{0}", _tables[i]), 
                            this._policy.Tables["tb_LogAggregatePolicy"].Columns["RuleID"], 
                            this._policy.Tables[_tables[i]].Columns["RuleID"]);
                    }
                    // Fill all rows
                    _adapters[_tables[i]].Fill(_policy, _tables[i]);
                }
            }
            catch(Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns, for each of the four table names, the current (non-deleted) rows whose RuleID
        /// equals ruleID; an unknown id gives four empty arrays, not an exception. It relies on
        /// _adapters, so it needs InitData to have run.
        /// </summary>
        private Dictionary<string, DataRow[]> _SelectTablesRowsByRuleID(Guid ruleID)
        {
            Dictionary<string, DataRow[]> results = new Dictionary<string, DataRow[]>(this._adapters.Count);
            foreach( string tableName in _tables )
            {
                results[tableName] = _policy.Tables[tableName].Select(string.Format("RuleID = '{0}'", ruleID), null, DataViewRowState.CurrentRows);
            }
            return results;
        }

        /// <summary>
        /// Adds diff to the Priority of every current parent row that matches condition; deleted
        /// rows are skipped because only CurrentRows are selected.
        /// </summary>
        private void _ArrangeRulesPriority(string condition, int diff)
        {
            foreach ( DataRow dr in _policy.Tables["tb_LogAggregatePolicy"].Select(condition, "Priority ASC", DataViewRowState.CurrentRows))
            {
                dr["Priority"] = (int)dr["Priority"] + diff;
            }
        }

        /// <summary>
        /// Makes room before a new row is inserted. Example: with priorities 1,2,3, adding at 2
        /// moves the old 2 and 3 to 3 and 4. It must be called before the new row is added, or the
        /// new row would be shifted too.
        /// </summary>
        private void _ArrangePrioritiesOnAddRule(int priority)
        {
            string con = string.Format("Priority >= {0}", priority);            
            this._ArrangeRulesPriority(con, 1);
        }

        /// <summary>
        /// Closes the gap left by a deleted rule. Example: after the rule at 2 is deleted from
        /// 1,2,3, the deleted row is no longer current, so only the old 3 matches and becomes 2.
        /// </summary>
        private void _AddRulesPrioritiesOnDeleteRule(int priority)
        {
            string con = string.Format("Priority >= {0}", priority);            
            this._ArrangeRulesPriority(con, -1);
        }

        /// <summary>
        /// Shifts the rows between the old and new positions. Example: old 4, new 2 turns 2 and 3
        /// into 3 and 4; old 2, new 4 turns 3 and 4 into 2 and 3; equal values change nothing. The
        /// moved row's own old value lies outside both ranges, so this must run before its Priority
        /// is changed.
        /// </summary>
        private void _ReorderRulesPriority(int oldPriority, int newPriority)
        {
            if (oldPriority > newPriority)  
            {   
                string con = string.Format("Priority < {0} AND Priority >= {1}", oldPriority, newPriority);                
                this._ArrangeRulesPriority(con, 1);
            }   
            else if (oldPriority < newPriority) 
            {
                string con = string.Format("Priority > {0} AND Priority <= {1}", oldPriority, newPriority);                
                this._ArrangeRulesPriority(con, -1);
            }
        }

        /// <summary>
        /// Creates one child row per entry in each of the rule's three collections, each with a new
        /// ID GUID and the parent's RuleID. parentRow must already be in its table, because
        /// SetParentRow and the RuleID constraint both need it there.
        /// </summary>
        private void _CloneRuleSubProperties(DataRow parentRow, ILogAggregateRule rule)
        {
            DataRow targetProduct, targetScope, ruleSetting;
            foreach( IProductInfo productInfo in rule.productInfoCollection )
            {
                targetProduct = _policy.Tables["tb_LogAggregateTargetProduct"].NewRow();
                targetProduct["ID"] = Guid.NewGuid();
                targetProduct["RuleID"] = parentRow["RuleID"];
                targetProduct["ProductType"] = productInfo.productType;
                targetProduct.SetParentRow(parentRow);
                _policy.Tables["tb_LogAggregateTargetProduct"].Rows.Add(targetProduct);
            }            

            foreach( IScopeInfo scopeInfo in rule.scopeInfoCollection )
            {                
                targetScope = _policy.Tables["tb_LogAggregateTargetScope"].NewRow();
                targetScope["ID"] = Guid.NewGuid();
                targetScope["RuleID"] = parentRow["RuleID"];
                targetScope["NodeID"] = scopeInfo.nodeID;
                targetScope["NodeType"] = scopeInfo.nodeType;
                targetScope.SetParentRow(parentRow);
                _policy.Tables["tb_LogAggregateTargetScope"].Rows.Add(targetScope);
            }              

            foreach( ILogInfo logInfo in rule.logInfoCollection )
            {
                ruleSetting = _policy.Tables["tb_LogAggregateRuleSetting"].NewRow();
                ruleSetting["ID"] = Guid.NewGuid();
                ruleSetting["RuleID"] = parentRow["RuleID"];
                ruleSetting["LogID"] = logInfo.logID;
                ruleSetting["LogSetting"] = logInfo.logSetting;
                ruleSetting.SetParentRow(parentRow);
                _policy.Tables["tb_LogAggregateRuleSetting"].Rows.Add(ruleSetting);
            }              
        }
        #endregion

        #region ILogAggregatePolicy Members
        /// <summary>
        /// Detached rule value handed out by New and Get; the policy copies it into rows on Add,
        /// Copy and Modify and never keeps the object itself.
        /// </summary>
        [Serializable]
        private class LogAggregateRule : ILogAggregateRule
        {
            #region ProductInfoCollection Definition
            /// <summary>
            /// Product types in insertion order, held in an ArrayList; Add does no duplicate check.
            /// </summary>
            private class ProductInfoCollection : IProductInfoCollection, IEnumerable
            {
                /// <summary>
                /// Value holder whose equality depends on productType alone.
                /// </summary>
                [Serializable]
                private class ProductInfo : IProductInfo
                {
                    #region ProductInfo Body
                    private int _productType;
                    int IProductInfo.productType
                    {
                        get
                        {
                            return this._productType;
                        }
                        set
                        {
                            this._productType = value;
                        }
                    }
                    #endregion

                    #region IProductInfo Members
                    /// <summary>
                    /// A null argument throws NullReferenceException here, and the collection
                    /// Equals methods catch that and return false.
                    /// </summary>
                    bool IProductInfo.Equals(IProductInfo obj)
                    {
                        return this._productType == obj.productType ? true : false;
                    }

                    public override bool Equals(object obj)
                    {
                        return ((IProductInfo)this).Equals((IProductInfo)obj);
                    }

                    public override int GetHashCode()
                    {
                        return base.GetHashCode() ^ this._productType.GetHashCode();
                    }

                    #endregion
                }

                private ArrayList m_alProductInfo = new ArrayList();

                #region IProductInfoCollection Members
                IEnumerator IEnumerable.GetEnumerator()
                {
                    return m_alProductInfo.GetEnumerator();
                }

                /// <summary>
                /// Counts must match, and then each product type in this collection must be present
                /// in obj, so the order of entries does not matter. Any exception, such as a null
                /// obj, yields false.
                /// </summary>
                bool IProductInfoCollection.Equals(IProductInfoCollection obj)
                {
                    bool ret = true;
                    try
                    {
                        IProductInfoCollection col = obj;
                        if (this.m_alProductInfo.Count != col.Count)
                        {
                            ret = false;
                        }
                        else
                        {
                            // same count, check one by one
                            foreach(IProductInfo pinfo in this.m_alProductInfo)
                            {
                                if(!col.Contains(pinfo.productType)) // at least one left, they never equal
                                {
                                    ret = false;
                                    break;
                                }
                            }
                        }
                    }
                    catch
                    {
                        ret = false;
                    }
                    return ret;
                }

                public override bool Equals(object obj)
                {
                    return ((IProductInfoCollection)this).Equals((IProductInfoCollection)obj);
                }

                public override int GetHashCode()
                {
                    return base.GetHashCode() ^ this.m_alProductInfo.GetHashCode();
                }


                IProductInfo IProductInfoCollection.this[int index]
                {
                    get
                    {
                        return (IProductInfo)this.m_alProductInfo[index];
                    }
                    set
                    {
                        this.m_alProductInfo[index] = value;
                    }
                }

                /// <summary>
                /// ArrayList.Contains calls each stored entry's Equals override, so an entry
                /// matches on productType even if it is a different object.
                /// </summary>
                bool IProductInfoCollection.Contains(IProductInfo productInfo)
                {
                    return this.m_alProductInfo.Contains(productInfo);
                }

                /// <summary>
                /// Wraps the number in a temporary ProductInfo so that the lookup goes through the
                /// productType-only Equals.
                /// </summary>
                bool IProductInfoCollection.Contains(int productType)
                {
                    IProductInfo pInfo = new ProductInfo();
                    pInfo.productType = productType;
                    return ((IProductInfoCollection) (this)).Contains(pInfo);
                }

                int IProductInfoCollection.Count
                {
                    get
                    {
                        return this.m_alProductInfo.Count;
                    }
                }

                /// <summary>
                /// Returns a detached entry; the caller sets productType and then passes it to Add.
                /// </summary>
                IProductInfo IProductInfoCollection.New()
                {
                    return new ProductInfo();
                }

                void IProductInfoCollection.Add(IProductInfo productInfo)
                {
                    this.m_alProductInfo.Add(productInfo);
                }

                void IProductInfoCollection.Delete(int index)
                {
                    this.m_alProductInfo.RemoveAt(index);
                }               

                void IProductInfoCollection.Clear()
                {
                    this.m_alProductInfo.Clear();
                }
                #endregion
            }
            #endregion

            #region ScopeInfoCollection Definition
            /// <summary>
            /// An OrderedDictionary keyed by nodeID, so entries keep insertion order and can be
            /// reached by position or by node id; a second entry with the same nodeID, or a null
            /// nodeID, makes Add throw.
            /// </summary>
            private class ScopeInfoCollection : OrderedDictionary, IScopeInfoCollection, IEnumerable
            {
                private class ScopeInfo : IScopeInfo
                {
                    #region ScopeInfo Body
                    private string _nodeID;
                    private int _nodeType;

                    string IScopeInfo.nodeID
                    {
                        get
                        {
                            return this._nodeID;
                        }
                        set
                        {
                            this._nodeID = value;
                        }
                    }

                    int IScopeInfo.nodeType
                    {
                        get
                        {
                            return this._nodeType;
                        }
                        set
                        {
                            this._nodeType = value;
                        }
                    }
                    #endregion

                    #region IScopeInfo Members
                    /// <summary>
                    /// Two scope entries are equal only when both nodeID and nodeType match.
                    /// </summary>
                    bool IScopeInfo.Equals(IScopeInfo obj)
                    {
                        return this._nodeID == obj.nodeID && this._nodeType == obj.nodeType ? true : false;
                    }

                    public override bool Equals(object obj)
                    {
                        return ((IScopeInfo)this).Equals((IScopeInfo)obj);
                    }

                    public override int GetHashCode()
                    {
                        return base.GetHashCode() ^ this._nodeID.GetHashCode() ^ this._nodeType.GetHashCode();
                    }
                    #endregion
                }

                #region IScopeInfoCollection Members
                
                /// <summary>
                /// After a count check, each entry is looked up in obj by its own nodeID. A nodeID
                /// that is missing from obj gives null, the comparison then throws, and the catch
                /// returns false.
                /// </summary>
                bool IScopeInfoCollection.Equals(IScopeInfoCollection obj)
                {
                    bool ret = true;
                    try
                    {
                        IScopeInfoCollection col = obj;
                        if (this.Count != col.Count)
                        {
                            ret = false;
                        }
                        else
                        {
                            // same count, check one by one
                            foreach(IScopeInfo sinfo in (IEnumerable)this)
                            {
                                if(!sinfo.Equals(col[sinfo.nodeID])) // at least one left, they never equal
                                {
                                    ret = false;
                                    break;
                                }
                            }
                        }
                    }
                    catch
                    {
                        ret = false;
                    }
                    return ret;
                }

                public override bool Equals(object obj)
                {
                    return ((IScopeInfoCollection)this).Equals((IScopeInfoCollection)obj);
                }

                public override int GetHashCode()
                {
                    return base.GetHashCode();
                }

                /// <summary>
                /// Enumerates the values only, so foreach over the interface gets scope entries and
                /// not key/value pairs.
                /// </summary>
                IEnumerator IEnumerable.GetEnumerator()
                {
                    return this.Values.GetEnumerator();
                }

                /// <summary>
                /// Setting by position replaces the value but keeps that slot's key, so storing an
                /// entry with another nodeID leaves it under the old key.
                /// </summary>
                IScopeInfo IScopeInfoCollection.this[int index]
                {
                    get
                    {
                        return (IScopeInfo) this[index];
                    }
                    set
                    {
                        this[index] = value;
                    }
                }

                /// <summary>
                /// Setting by a key that is not present adds a new entry at the end, as
                /// OrderedDictionary does.
                /// </summary>
                IScopeInfo IScopeInfoCollection.this[string nodeID]
                {
                    get
                    {
                        return (IScopeInfo) this[nodeID];
                    }
                    set
                    {
                        this[nodeID] = value;
                    }
                }

                int IScopeInfoCollection.Count
                {
                    get
                    {
                        return this.Count;
                    }
                }

                IScopeInfo IScopeInfoCollection.New()
                {
                    return new ScopeInfo();
                }

                void IScopeInfoCollection.Add(IScopeInfo scopeInfo)
                {
                    // The key is taken from the entry at the time of adding; changing nodeID
                    // afterwards does not re-key it.
                    this.Add(scopeInfo.nodeID, scopeInfo);
                }

                void IScopeInfoCollection.Delete(string nodeID)
                {
                    this.Remove(nodeID);
                }

                
                /// <summary>
                /// Inside the class, this.Clear() binds to OrderedDictionary.Clear and not to this
                /// explicit member, so the call does not recurse; the same binding applies to
                /// this.Count above.
                /// </summary>
                void IScopeInfoCollection.Clear()
                {
                    this.Clear();
                }
                #endregion
            }
            #endregion

            #region LogInfoCollection Definition
            /// <summary>
            /// Keyed by the decimal text of logID (logID 12 is stored under "12"), so Delete and
            /// the string indexer expect that form. A repeated logID makes Add throw.
            /// </summary>
            private class LogInfoCollection : OrderedDictionary, ILogInfoCollection, IEnumerable
            {
                private class LogInfo : ILogInfo
                {
                    #region LogInfo Body
                    private int _logID;
                    public int logID
                    {
                        get
                        {
                            return this._logID;
                        }
                        set
                        {
                            this._logID = value;
                        }
                    }

                    private String _logSetting;
                    public string logSetting
                    {
                        get
                        {
                            return this._logSetting;
                        }
                        set
                        {
                            this._logSetting = value;
                        }
                    }

                    #endregion

                    #region ILogInfo Members
                    /// <summary>
                    /// Matches on both logID and logSetting; the argument is cast to LogInfo, so an
                    /// ILogInfo of another class throws InvalidCastException, which the collection
                    /// Equals turns into false.
                    /// </summary>
                    bool ILogInfo.Equals(ILogInfo obj)
                    {
                        return this._logID == ((LogInfo)obj)._logID && this._logSetting == ((LogInfo)obj)._logSetting ? true : false;
                    }

                    public override bool Equals(object obj)
                    {
                        return ((ILogInfo)this).Equals((ILogInfo)obj);
                    }

                    public override int GetHashCode()
                    {
                        return base.GetHashCode() ^ this._logID.GetHashCode() ^ this._logSetting.GetHashCode();
                    }
                    #endregion
                }        
                
                #region ILogInfoCollection Members
                /// <summary>
                /// Uses the same pattern as the scope collection, but looks each entry up in obj by
                /// logID.ToString(); a missing key or a differing setting gives false.
                /// </summary>
                bool ILogInfoCollection.Equals(ILogInfoCollection obj)
                {
                    bool ret = true;
                    try
                    {
                        ILogInfoCollection col = obj;
                        if (this.Count != col.Count)
                        {
                            ret = false;
                        }
                        else
                        {
                            // same count, check one by one
                            foreach(ILogInfo linfo in (IEnumerable)this)
                            {
                                if(!linfo.Equals(col[linfo.logID.ToString()])) // at least one left, they never equal
                                {
                                    ret = false;
                                    break;
                                }
                            }
                        }
                    }
                    catch
                    {
                        ret = false;
                    }
                    return ret;
                }

                public override bool Equals(object obj)
                {
                    return ((ILogInfoCollection)this).Equals((ILogInfoCollection)obj);
                }

                public override int GetHashCode()
                {
                    return base.GetHashCode();
                }

                IEnumerator IEnumerable.GetEnumerator()
                {
                    return this.Values.GetEnumerator();
                }

                ILogInfo ILogInfoCollection.this[int index]
                {
                    get
                    {
                        return (ILogInfo) this[index];
                    }
                    set
                    {
                        this[index] = value;
                    }
                }

                ILogInfo ILogInfoCollection.this[string logID]
                {
                    get
                    {
                        return (ILogInfo) this[logID];
                    }
                    set
                    {
                        this[logID] = value;
                    }
                }

                int ILogInfoCollection.Count
                {
                    get
                    {
                        return this.Count;
                    }
                }

                ILogInfo ILogInfoCollection.New()
                {
                    return new LogInfo();
                }

                void ILogInfoCollection.Add(ILogInfo logInfo)
                {
                    this.Add(logInfo.logID.ToString(), logInfo);
                }

                void ILogInfoCollection.Delete(string logID)
                {
                    this.Remove(logID);
                }
                
                void ILogInfoCollection.Clear()
                {
                    this.Clear();
                }
                #endregion
            }            
            #endregion

            /// <summary>
            /// Fixed at construction and exposed without a setter, so a rule keeps its id for life.
            /// </summary>
            private Guid _ruleID;
            private string _name;
            private string _comment;
            private int _priority;
            private bool _enabled;
            /// <summary>
            /// The three collections are created with the rule and never replaced; callers fill
            /// them through the interface getters.
            /// </summary>
            private ProductInfoCollection m_productInfoCollection = new ProductInfoCollection();
            private ScopeInfoCollection _scopeInfoCollection = new ScopeInfoCollection();       
            private LogInfoCollection _logInfoCollection = new LogInfoCollection();

            /// <summary>
            /// Used by New; Copy ignores this id and creates a new one for the copy's row.
            /// </summary>
            public LogAggregateRule()
            {
                this._ruleID = Guid.NewGuid();
            }

            /// <summary>
            /// Used by Get so the rebuilt object carries the stored RuleID.
            /// </summary>
            public LogAggregateRule(Guid guid)
            {
                this._ruleID = guid;
            }

            #region ILogAggregateRule Members

            /// <summary>
            /// All five scalar values and the three collections must match; each collection
            /// comparison runs the other rule's collection Equals against this rule's collection.
            /// </summary>
            bool ILogAggregateRule.Equals(ILogAggregateRule rule)
            {
                return  rule.name == this._name
                     && rule.comment == this._comment
                     && rule.ruleID == this._ruleID
                     && rule.priority == this._priority
                     && rule.enabled == this._enabled
                     && rule.productInfoCollection.Equals(this.m_productInfoCollection)
                     && rule.scopeInfoCollection.Equals(this._scopeInfoCollection)
                     && rule.logInfoCollection.Equals(this._logInfoCollection);

            }

            public override bool Equals(object obj)
            {
                return ((ILogAggregateRule)this).Equals((ILogAggregateRule)obj);
            }
            public override int GetHashCode()
            {
                return base.GetHashCode() ^ _name.GetHashCode() ^ _comment.GetHashCode() ^ _priority.GetHashCode() ^ _enabled.GetHashCode() ^ m_productInfoCollection.GetHashCode() ^ _scopeInfoCollection.GetHashCode() ^ _logInfoCollection.GetHashCode();
            }
            Guid ILogAggregateRule.ruleID
            {
                get
                {
                    return this._ruleID;
                }
            }

            string ILogAggregateRule.name
            {
                get
                {
                    return this._name;
                }
                set
                {
                    this._name = value;
                }
            }

            string ILogAggregateRule.comment
            {
                get
                {
                    return this._comment;
                }
                set
                {
                    this._comment = value;
                }
            }

            int ILogAggregateRule.priority
            {
                get
                {
                    return this._priority;
                }
                set
                {
                    this._priority = value;
                }
            }

            bool ILogAggregateRule.enabled
            {
                get
                {
                    return this._enabled;
                }
                set
                {
                    this._enabled = value;
                }
            }

            IProductInfoCollection ILogAggregateRule.productInfoCollection
            {
                get
                {
                    return this.m_productInfoCollection;
                }
            }

            IScopeInfoCollection ILogAggregateRule.scopeInfoCollection
            {
                get
                {
                    return this._scopeInfoCollection;
                }
            }

            ILogInfoCollection ILogAggregateRule.logInfoCollection
            {
                get
                {
                    return this._logInfoCollection;
                }
            }
            #endregion           
        }

        /// <summary>
        /// ReadOnlyCollectionBase has no public Add, so rules enter only through the constructor or
        /// the explicit interface Add; GetPage fills one in sorted order.
        /// </summary>
        private class LogAggregateRuleCollection : ReadOnlyCollectionBase, ILogAggregateRuleCollection, IEnumerable
        {
            public LogAggregateRuleCollection()
            {
            }

            public LogAggregateRuleCollection(IList sourceList)
            {
                InnerList.AddRange(sourceList);
            }

            void ILogAggregateRuleCollection.Add(ILogAggregateRule rule)
            {
                InnerList.Add(rule);
            }
            
            /// <summary>
            /// Compares position by position, so the same rules in a different order count as
            /// unequal; a null or failing argument yields false.
            /// </summary>
            bool ILogAggregateRuleCollection.Equals(ILogAggregateRuleCollection obj)
            {
                bool ret = true;
                try
                {
                    ILogAggregateRuleCollection col = obj;
                    if (this.InnerList.Count != col.Count)
                    {
                        ret = false;
                    }
                    else
                    {
                        // same count, check one by one
                        for(int i=0; i<this.InnerList.Count; i++)
                        {
                            if(!this.InnerList[i].Equals(col[i])) // every element should be the same
                            {
                                ret = false;
                                break;
                            }
                        }
                    }
                }
                catch
                {
                    ret = false;
                }
                return ret;
                
            }

            public override bool Equals(object obj)
            {
                return ((ILogAggregateRuleCollection)this).Equals((ILogAggregateRuleCollection)obj);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return InnerList.GetEnumerator();
            }

            ILogAggregateRule ILogAggregateRuleCollection.this[int index]
            {
                get
                {
                    return (ILogAggregateRule) InnerList[index];
                }
            }

            int ILogAggregateRuleCollection.Count
            {
                get
                {
                    return InnerList.Count;
                }
            }
        }

        /// <summary>
        /// Counts the parent rows that are not deleted, added rows included. It resets
        /// RowStateFilter on the table's shared DefaultView, the same view whose Sort GetPage sets.
        /// </summary>
        int ILogAggregatePolicy.Count
        {
            get
            {
                int count = 0;
                try
                {
                    DataView dv = this._policy.Tables["tb_LogAggregatePolicy"].DefaultView;
                    dv.RowStateFilter = DataViewRowState.CurrentRows;
                    count = dv.Count;
                }
                catch (Exception e)
                {
                    throw e;
                }
                return count;
            }
        }

        /// <summary>
        /// The returned rule has a new GUID and stays outside the DataSet until it is passed to
        /// Add.
        /// </summary>
        ILogAggregateRule ILogAggregatePolicy.New()
        {
            return new LogAggregateRule();
        }        

        /// <summary>
        /// Derives the connection from the registry and DataSource.xml; the overload below takes a
        /// caller-supplied connection string and otherwise does the same steps.
        /// </summary>
        void ILogAggregatePolicy.InitData()
        {
            try
            {                
                this._conn = new SqlConnection(this._GetCALLEDOROdbcConnStr());
                this._InitStaticCmd();
		        this._LoadData();
            }
            catch (Exception e)
            {
                throw e;    
            }
        }

        void ILogAggregatePolicy.InitData(string connStr)
        {
            try
            {                
                this._conn = new SqlConnection(connStr);
                this._InitStaticCmd();
		        this._LoadData();
            }
            catch (Exception e)
            {
                throw e;    
            }
        } 

        /// <summary>
        /// Builds the parent row from the rule, shifts existing priorities at or above
        /// rule.priority up by one, adds the row, and then adds the children. Example: with 1,2,3,
        /// adding at 2 leaves the new rule at 2 and the others at 1,3,4.
        /// </summary>
        void ILogAggregatePolicy.Add(ILogAggregateRule rule)
        {
            try
            {
                DataRow parentRow = _policy.Tables["tb_LogAggregatePolicy"].NewRow();
                parentRow["RuleID"] = rule.ruleID;
                parentRow["Name"] = rule.name;
                parentRow["Comment"] = rule.comment;
                parentRow["Enabled"] = rule.enabled;
                parentRow["Priority"] = rule.priority;

                this._ArrangePrioritiesOnAddRule(rule.priority);
                this._policy.Tables["tb_LogAggregatePolicy"].Rows.Add(parentRow);

                this._CloneRuleSubProperties(parentRow, rule);
            }
            catch(Exception e)
            {
                ((ILogAggregatePolicy) this).Cancel();
                throw e;
            }           
        }       

        /// <summary>
        /// Adds a copy under a new RuleID, with "Copy " prefixed to the name, and always at
        /// priority 1: every existing rule moves down one place and rule.priority is ignored. The
        /// children are taken from the rule object's collections, not from stored rows.
        /// </summary>
        void ILogAggregatePolicy.Copy(ILogAggregateRule rule)
        {
            try
            {
                DataRow parentRow = _policy.Tables["tb_LogAggregatePolicy"].NewRow();
                parentRow["RuleID"] = Guid.NewGuid();
                parentRow["Name"] = "Copy " + rule.name;
                parentRow["Comment"] = rule.comment;
                parentRow["Enabled"] = rule.enabled;
                parentRow["Priority"] = 1;

                this._ArrangePrioritiesOnAddRule(1);
                this._policy.Tables["tb_LogAggregatePolicy"].Rows.Add(parentRow);

                this._CloneRuleSubProperties(parentRow, rule);
            }
            catch(Exception e)
            {
                ((ILogAggregatePolicy) this).Cancel();
                throw e;
            }            
        }
        
        /// <summary>
        /// Marks the rule's parent and child rows deleted, or removes them outright if they were
        /// added and never saved, and then closes the priority gap. An unknown ruleID leaves the
        /// parent array empty; indexing it throws, Cancel runs, and the exception is rethrown.
        /// </summary>
        void ILogAggregatePolicy.Delete(Guid ruleID)
        {
            try
            {
                Dictionary<string, DataRow[]> rows = this._SelectTablesRowsByRuleID(ruleID);
                int oldPriority = (int)rows["tb_LogAggregatePolicy"][0]["Priority"];
                foreach( KeyValuePair<string, DataRow[]> pair in rows )
                {
                    for( int i=0; i<pair.Value.Length; i++ )
                    {
                        pair.Value[i].Delete();
                    }
                }
                this._AddRulesPrioritiesOnDeleteRule(oldPriority);
            }
            catch(Exception e)
            {
                ((ILogAggregatePolicy) this).Cancel();
                throw e;
            }            
        }

        void ILogAggregatePolicy.Modify(ILogAggregateRule rule)
        {
            try
            {                
                Dictionary<string, DataRow[]> rows = this._SelectTablesRowsByRuleID(rule.ruleID);                
                // As in Delete, an unknown ruleID throws here and everything pending is rolled
                // back.
                DataRow parentRow = rows["tb_LogAggregatePolicy"][0];
                // FIELD 1:Name, 2:Comment, 3:Enabled, 4:Priority,
                // Modify Parent Row
                parentRow["Name"] = rule.name;
                parentRow["Comment"] = rule.comment;
                parentRow["Enabled"] = rule.enabled;
                // Reorder the priorities first
                this._ReorderRulesPriority((int)parentRow["Priority"], rule.priority);                
                parentRow["Priority"] = rule.priority;
                
                // Delete the old children rows
                for (int i=0; i<rows["tb_LogAggregateTargetProduct"].Length; i++)
                {
                    rows["tb_LogAggregateTargetProduct"][i].Delete();
                }
                for (int i=0; i<rows["tb_LogAggregateTargetScope"].Length; i++)
                {
                    rows["tb_LogAggregateTargetScope"][i].Delete();
                }
                for (int i=0; i<rows["tb_LogAggregateRuleSetting"].Length; i++)
                {
                    rows["tb_LogAggregateRuleSetting"][i].Delete();
                }

                // Add new children rows
                this._CloneRuleSubProperties(parentRow, rule);
            }
            catch(Exception e)
            {
                ((ILogAggregatePolicy) this).Cancel();
                throw e;
            }   
            
        }

        /// <summary>
        /// Discards all rows, pending edits included, and refills each table with its stored SELECT
        /// in parent-first order so that child rows find their parents.
        /// </summary>
        void ILogAggregatePolicy.Refresh()
        {
            try
            {
                this._policy.Clear();                
                foreach( string tableName in _tables )
                {
                    this._adapters[tableName].Fill(this._policy, tableName);
                }
            }
            catch(Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// For each table in order, a command builder derives write statements from the adapter's
        /// SELECT, which needs the table's key, and Update sends inserts, updates and deletes. If
        /// one table fails, the tables before it are already written and accepted, and the later
        /// ones keep their pending changes.
        /// </summary>
        void ILogAggregatePolicy.Save()
        {        
            foreach( string tableName in _tables )
            {
                using (SqlCommandBuilder _cb = new SqlCommandBuilder(this._adapters[tableName]))
                {
                    this._adapters[tableName].UpdateCommand = _cb.GetUpdateCommand();                    
                    this._adapters[tableName].Update(this._policy.Tables[tableName]);
                    this._policy.Tables[tableName].AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Restores every table to its last accepted state; children are rolled back before the
        /// parent table.
        /// </summary>
        void ILogAggregatePolicy.Cancel()
        {
            for( int i=_tables.Length-1; i>=0; i-- )
            {
                _policy.Tables[_tables[i]].RejectChanges();
            }
        }


        /// <summary>
        /// Builds a payload of salt, the UInt16 message code and the user id as Unicode, sends it
        /// to the port read from the process table, and converts the first two bytes of the reply
        /// to Int16 without keeping the value. A reply shorter than two bytes makes ToInt16 throw.
        /// </summary>
        void ILogAggregatePolicy.Notify(string userID)
        {
            using (StreamBuffer sb = new StreamBuffer())
            {
                sb.AddSalt(Helper.Secret);
                sb.AddUInt16((UInt16)ipcMsgType.SC_TRIGGER_LOG_POLICY_CHANGED_REQUEST);
                sb.AddUnicodeStr(userID);                    

	            BitConverter.ToInt16(new IPCClient(_GetCmdProcPort()).Send(sb), 0);
            }
        }
        
       

        /// <summary>
        /// Rebuilds a new rule object from the current rows each time it is called, so changes to
        /// the returned object do not affect the DataSet until Modify. An unknown id throws
        /// NullReferenceException.
        /// </summary>
        ILogAggregateRule ILogAggregatePolicy.Get(Guid ruleID)
        {
            ILogAggregateRule rule = null;
            try
            {
                Dictionary<string, DataRow[]> rowsDict = this._SelectTablesRowsByRuleID(ruleID);                
                
                if(rowsDict["tb_LogAggregatePolicy"].Length > 0)
                {
                    // Name and Comment read a DBNull value as null; the other columns are cast
                    // directly, so a DBNull value in them makes this throw InvalidCastException.
                    rule = new LogAggregateRule((Guid)rowsDict["tb_LogAggregatePolicy"][0]["RuleID"]);
                    rule.name = rowsDict["tb_LogAggregatePolicy"][0]["Name"] as string;
                    rule.comment = rowsDict["tb_LogAggregatePolicy"][0]["Comment"] as string;
                    rule.priority = (int)rowsDict["tb_LogAggregatePolicy"][0]["Priority"];
                    rule.enabled = (bool)rowsDict["tb_LogAggregatePolicy"][0]["Enabled"];
                }

                if( rule != null )
                {                   
                    for (int i=0; i<rowsDict["tb_LogAggregateTargetProduct"].Length; i++)
                    {
                        DataRow dataRow = rowsDict["tb_LogAggregateTargetProduct"][i];                        
                        // Child rows are copied in the order Select returned them; two scope rows
                        // with the same NodeID, or two settings with the same LogID, make the
                        // keyed Add throw.
                        IProductInfo productInfo = rule.productInfoCollection.New();
                        productInfo.productType = (int)dataRow["ProductType"];
                        rule.productInfoCollection.Add(productInfo);
                    }
                    for (int i=0; i<rowsDict["tb_LogAggregateTargetScope"].Length; i++)
                    {
                        DataRow dataRow = rowsDict["tb_LogAggregateTargetScope"][i];
                        IScopeInfo scopeInfo = rule.scopeInfoCollection.New();
                        // A DBNull NodeID or LogSetting fails the string cast and throws
                        // InvalidCastException.
                        scopeInfo.nodeID = (string)dataRow["NodeID"];
                        scopeInfo.nodeType = (int)dataRow["NodeType"];
                        rule.scopeInfoCollection.Add(scopeInfo);
                    }
                    for (int i=0; i<rowsDict["tb_LogAggregateRuleSetting"].Length; i++)
                    {
                        DataRow dataRow = rowsDict["tb_LogAggregateRuleSetting"][i];
                        ILogInfo logInfo = rule.logInfoCollection.New();
                        logInfo.logID = (int)dataRow["LogID"];
                        logInfo.logSetting = (string)dataRow["LogSetting"];
                        rule.logInfoCollection.Add(logInfo);
                    }
                }
                else
                {
                    throw new NullReferenceException();
                }
            }
            catch(Exception e)
            {
                throw e;
            }

            return rule;
        }

        /// <summary>
        /// Returns the enabled rule with the lowest Priority number whose product list contains
        /// productType or ALL_PRODUCT_ID and one of whose scope nodes the stored procedure accepts
        /// for entityID; if there is none, it returns null. The connection stays open for the whole
        /// loop and is closed in finally.
        /// </summary>
        ILogAggregateRule ILogAggregatePolicy.GetMatch(int productType, string entityID)
        {
            ILogAggregateRule rule = null;
            try
            {
                DataRow[] rows = _policy.Tables["tb_LogAggregateTargetProduct"].Select($"ProductType = '{productType}' OR ProductType={ALL_PRODUCT_ID}", "", DataViewRowState.CurrentRows);
                _cmdGetMatch.Connection.Open();
                // Keyed by Priority, so enumeration visits candidates from the smallest number
                // upward.
                SortedDictionary<int, Guid> candidates = new SortedDictionary<int, Guid>();
                for ( int i=0; i<rows.Length; i++ )
	            {
		            DataRow[] scopes = 
			            _policy.Tables["tb_LogAggregateTargetScope"].Select($"RuleID = '{rows[i]["RuleID"]}'", null, DataViewRowState.CurrentRows);
		            for( int j=0; j<scopes.Length; j++ )
		            {
				        this._cmdGetMatch.Parameters["@ParentGuid"].Value = scopes[j]["NodeID"].ToString();
				        this._cmdGetMatch.Parameters["@Guid"].Value = entityID;
				        this._cmdGetMatch.ExecuteNonQuery();
				        if( (bool)this._cmdGetMatch.Parameters["@Result"].Value )
				        {
					        DataRow[] ruleRow =
						        _policy.Tables["tb_LogAggregatePolicy"].Select($"RuleID = '{scopes[j]["RuleID"]}'", "Priority", DataViewRowState.CurrentRows);
					        for( int k=0; k<ruleRow.Length; k++ )
						    {
						        // A rule can be reached more than once, through both its exact
						        // product type and ALL_PRODUCT_ID or through several matching
						        // scopes; this check keeps a single entry for it.
						        if (!candidates.ContainsValue((Guid)ruleRow[k]["RuleID"]))
						        {
						            candidates.Add((int)ruleRow[k]["Priority"],(Guid)ruleRow[k]["RuleID"]);
						        }
						    }						    
				        }
		            }	    
	            }
                // Example: if B at priority 1 is disabled and A at priority 3 is enabled, B is
                // skipped and A is returned.
                foreach (KeyValuePair<int, Guid> item in candidates)
                {
		            Guid guidRuleID = item.Value;
		            if ( ((ILogAggregatePolicy) this).Get(guidRuleID).enabled )
		            {
		                rule = ((ILogAggregatePolicy) this).Get(guidRuleID);
		                break;
		            }	            
	            }       
            }
            catch (Exception e)
            {
                throw e; 
            }
            finally
            {
                _cmdGetMatch.Connection.Close();
            }
            return rule;
        }

        /// <summary>
        /// Sorts the shared DefaultView by the chosen field and direction (for example Priority
        /// with Desc gives "Priority DESC") and returns the rules from position start up to, but
        /// not including, start + maxRec. Each rule is rebuilt through Get. The Sort stays on the
        /// view after the call.
        /// </summary>
        ILogAggregateRuleCollection ILogAggregatePolicy.GetPage(OrderField field, OrderDirection direction, int start, int maxRec, ref int actual)
        {
            ILogAggregateRuleCollection ruleCol = null;
            try
            {
                string fieldStr = "";
                switch( field )
		        {
			        case OrderField.RuleID:
				        fieldStr = "RuleID ";
				        break;
			        case OrderField.Priority:
				        fieldStr = "Priority ";
				        break;
			        case OrderField.Name:
				        fieldStr = "Name ";
				        break;
			        case OrderField.Comment:
				        fieldStr = "Comment ";
				        break;
		        }
		        switch ( direction )
		        {
		            case OrderDirection.Asc:
				        fieldStr += "ASC";
				        break;
		            case OrderDirection.Desc:
				        fieldStr += "DESC";
				        break;
		        }                
		
		        DataView dv = _policy.Tables["tb_LogAggregatePolicy"].DefaultView;                
                dv.Sort = fieldStr;
                dv.RowStateFilter = DataViewRowState.CurrentRows;
                dv.RowFilter = "";

                ruleCol = new LogAggregateRuleCollection();
                // Example: start 10, maxRec 5 and Count 12 give stop 15, which is clipped to 12,
                // so rows 10 and 11 are returned. A start past Count, or a sum that overflows to a
                // negative value, returns an empty collection.
                int stop = start + maxRec;
                if( stop >= ((ILogAggregatePolicy)this).Count )
                    stop = ((ILogAggregatePolicy)this).Count;
                // A negative start is raised to 0, and this happens after stop is computed, so
                // start -3 with maxRec 5 returns rows 0 and 1.
                if( start < 0 )
                    start = 0;
                for( int i=start; i<stop; i++)
                {
                    Guid guid = (Guid)dv[i]["RuleID"];
                    ILogAggregateRule rule = ((ILogAggregatePolicy)this).Get(guid);
                    ruleCol.Add(rule);
                }
            }
            catch(Exception e)
            {
                throw e;
            }

            return ruleCol;
        }
        #endregion
    }
}
