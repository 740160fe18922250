/*
 * Plain data holders used when turning filter and search criteria into SQL: a tree of filter
 * nodes, the join and where settings for one criterion, and the parts of one assembled statement.
 * Every member is a stored value behind a get/set property, and the only behavior is a member-wise
 * copy of the criterion settings.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlmeZo.CALLEDOR.CmdProcessor.NET.CmdHandler.Inventory
{
    /// <summary>
    /// Each node can hold further nodes in child, keyed by string, so filters nest to any depth.
    /// The dictionaries and param start null and nothing here creates them, so callers must assign
    /// them before adding entries.
    /// </summary>
    public class FilterInfo
    {
        private string m_id;
        private string m_UIString;
        /// <summary>
        /// These three fields are public and also exposed by the properties below, so both routes
        /// read and write the same storage.
        /// </summary>
        public Dictionary<string, string> m_attribute;
        public Dictionary<string, FilterInfo> m_child;
        public JObject m_param;

        public string id
        {
            get { return m_id; }
            set { m_id = value; }
        }
        public string UIString
        {
            get { return m_UIString; }
            set { m_UIString = value; }
        }
        public Dictionary<string, string> attribute {
            get { return m_attribute; }
            set { m_attribute = value; }
        }
        public Dictionary<string, FilterInfo> child
        {
            get { return m_child; }
            set { m_child = value; }
        }
        public JObject param
        {
            get { return m_param; }
            set { m_param = value; }
        }
    }

    /// <summary>
    /// Holds, as plain strings, how one criterion joins its source and which field and type its
    /// where condition uses; no value is checked or parsed here.
    /// </summary>
    public class CriteriaSQLInfo
    {
        private string m_joinSource;
        private string m_sourceType;
        private string m_joinSourceSQL;
        private string m_joinField;
        private string m_wherefield;
        private string m_whereType;
        private string m_conditionType;

        public String joinSource
        {
            get { return m_joinSource; }
            set { m_joinSource = value; }
        }
        public String sourceType
        {
            get { return m_sourceType; }
            set { m_sourceType = value; }
        }
        public String joinSourceSQL
        {
            get { return m_joinSourceSQL; }
            set { m_joinSourceSQL = value; }
        }
        public String joinField
        {
            get { return m_joinField; }
            set { m_joinField = value; }
        }
        public String wherefield
        {
            get { return m_wherefield; }
            set { m_wherefield = value; }
        }
        public String whereType
        {
            get { return m_whereType; }
            set { m_whereType = value; }
        }
        public String conditionType
        {
            get { return m_conditionType; }
            set { m_conditionType = value; }
        }

        /// <summary>
        /// Builds a new instance with every field copied; because all fields are immutable strings,
        /// setting a property on the copy later leaves the original unchanged.
        /// </summary>
        public CriteriaSQLInfo clone()
        {
            CriteriaSQLInfo clInfo = new CriteriaSQLInfo();
            clInfo.joinSource = m_joinSource;
            clInfo.sourceType = m_sourceType;
            clInfo.joinSourceSQL = m_joinSourceSQL;
            clInfo.joinField = m_joinField;
            clInfo.wherefield = m_wherefield;
            clInfo.whereType = m_whereType;
            clInfo.conditionType = m_conditionType;

            return clInfo;
        }
    }

    /// <summary>
    /// Carries the pieces of one generated statement as separate strings, so each part can be set
    /// on its own before they are combined.
    /// </summary>
    public class SQLStmtInfo
    {
        private string m_selectStmt;
        private string m_whereStmt;
        private string m_joinSourceName;

        public String selectStmt//The column list in the select and group by statements
        {
            get { return m_selectStmt; }
            set { m_selectStmt = value; }
        }
        public String whereStmt
        {
            get { return m_whereStmt; }
            set { m_whereStmt = value; }
        }
        public String joinSourceName
        {
            get { return m_joinSourceName; }
            set { m_joinSourceName = value; }
        }

    } //class SQLStmtInfo
}
