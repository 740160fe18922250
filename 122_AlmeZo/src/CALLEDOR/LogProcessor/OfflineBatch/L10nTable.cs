/*
 * Loads two XML documents, an ID map and a string table, and writes their entries into the
 * L10NTMCM SQL table, either by rebuilding the table or by upserting row by row. Each
 * TableMapping/Item in the ID-map document gives a category plus an IdMapName, a StrTableName or
 * both. IdMapping turns a named mapping table into a symbolic-name-to-number dictionary, and
 * string tables are walked per language. RecreateTableData collects the rows in a DataTable,
 * bulk-copies them into a scratch table and then swaps them into L10NTMCM in one transaction.
 * Update instead drives IdMappingUpdater and StringTableUpdater, the latter fed by
 * StringTableWalker events, against the live table, while NotificationEvent separately sets four
 * named system events.
 */
using System;
using System.Data;
using System.IO;
using System.Data.SqlClient;
using System.Collections.Generic;

using System.Xml.XPath;

namespace AlmeZo.CALLEDOR.LogProcessor.OfflineBatch
{
    public class L10nTable
    {
        /// <summary>
        /// Parsed once in the constructor and only read afterwards; it holds both the TableMapping
        /// items and the IDMappingTable sections that IdMapping queries.
        /// </summary>
        readonly XPathDocument m_xIdMap;
        /// <summary>
        /// Holds the StringTable sections, each expected two levels below a Language element whose
        /// Type attribute gives the language code.
        /// </summary>
        readonly XPathDocument m_xStrTbl;

        /// <summary>
        /// Both files are read completely here, so a missing or malformed file throws from the
        /// constructor rather than later; a null path gives ArgumentNullException before any file
        /// is opened.
        /// </summary>
        public L10nTable(string idmapFilename, string stringTableFilename)
        {
            if (idmapFilename == null || stringTableFilename == null)
                throw new ArgumentNullException();

            // The readers are only needed while parsing: XPathDocument keeps its own in-memory
            // copy, so disposing them at the end of this block does not affect later queries.
            using (StreamReader idmapReader = new StreamReader(idmapFilename))
            using (StreamReader stringReader = new StreamReader(stringTableFilename))
            {
                m_xIdMap = new XPathDocument(idmapReader);
                m_xStrTbl = new XPathDocument(stringReader);
            }
        }

        /// <summary>
        /// Rebuilds L10NTMCM: rows from all mapping items are collected in memory, bulk-copied into
        /// tmp_L10NTMCM_, then deduplicated into L10NTMCM in one transaction. A null connection
        /// throws, while a connection that is not open is only logged and nothing is changed.
        /// </summary>
        public void RecreateTableData(SqlConnection conn)
        {
            if (conn == null)
            {
                throw new ArgumentNullException();
            }

            if (conn.State != ConnectionState.Open)
            {
                Logger.Instance.Warn("SqlConnection.State != Open");
                return;
            }

            // The same item selection Update uses, so both paths see the same mapping items in
            // document order.
            XPathNodeIterator nodesMap = m_xIdMap.CreateNavigator().Select("//TableMapping/Item");

            if (nodesMap == null)
            {
                Logger.Instance.Warn("Can't find XPath(m_xIdMap): //TableMapping/Item");
                return;
            }

            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            cmd.CommandType = CommandType.Text;
            // Recreates tmp_L10NTMCM_ as an empty copy of L10NTMCM: WHERE 1=2 matches no row, so
            // SELECT INTO copies only the columns, including the id column the swap query uses to
            // tell earlier rows from later ones. Any earlier scratch table is dropped first
            // because SELECT INTO fails when the name already exists.
            cmd.CommandText = "" +
                    " IF EXISTS ( SELECT ID FROM dbo.sysobjects o WHERE o.xtype in ('U') AND o.id = OBJECT_ID(N'tmp_L10NTMCM_') )" +
                    " BEGIN" +
                    " DROP TABLE tmp_L10NTMCM_" +
                    " END" +
                    " SELECT * INTO tmp_L10NTMCM_ FROM L10NTMCM WITH(NOLOCK) WHERE 1=2";
            cmd.ExecuteNonQuery();

            // The columns are untyped strings, so category and idmap are held as text and
            // converted by SQL Server during the bulk copy; the names match the column mappings
            // set up below.
            DataTable dt = new DataTable();
            dt.Columns.Add("category");
            dt.Columns.Add("idmap");
            dt.Columns.Add("symbolic");
            dt.Columns.Add("displayname");
            dt.Columns.Add("lang");

            while (nodesMap.MoveNext())
            {
                // Any failure for one item, such as a non-numeric Category or MapItem ID, is
                // logged and the loop moves on, so a bad item loses only its own rows; rows it
                // already added before failing stay in the table.
                try
                {
                    int category = int.Parse(nodesMap.Current.GetAttribute("Category", ""));
                    string idmapName = nodesMap.Current.GetAttribute("IdMapName", "");
                    string stringTableName = nodesMap.Current.GetAttribute("StrTableName", "");
                    // An empty dictionary when there is no IdMapName lets the string path below
                    // use the same lookup, with every lookup missing and so every idmap null.
                    Dictionary<string, int> map = idmapName.Length > 0 ?
                                            new IdMapping(idmapName, m_xIdMap) :
                                            new Dictionary<string, int>();
                    if (stringTableName.Length > 0)
                    {
                        // Selects every StringTable of that name, one per language section; the
                        // name is placed into the XPath literal as is.
                        XPathNodeIterator nodesString = m_xStrTbl.CreateNavigator().Select(
                                    string.Format("//Category[@Type='SLF_PRODUCT_TVCS']/StringTable[@Name='{0}']",
                                    stringTableName
                                    ));

                        if (nodesString == null)
                        {
                            Logger.Instance.Debug("tableNodes == null");
                            // This continue belongs to the outer loop, so the whole mapping item
                            // is skipped.
                            continue;
                        }

                        while (nodesString.MoveNext())
                        {
                            // The StringTable's grandparent must be a Language element; tables
                            // nested any other way produce no rows.
                            XPathNavigator langNode = nodesString.Current.SelectSingleNode("../..");

                            if (!langNode.LocalName.Equals("Language"))
                            {
                                Logger.Instance.Debug("!langNode.LocalName.Equals(Language)");
                                continue;
                            }
                            // A missing Type attribute gives an empty string, which then becomes
                            // the lang value.
                            string lang = langNode.GetAttribute("Type", "");

                            XPathNodeIterator stringNodes = nodesString.Current.SelectChildren("String", "");

                            if (stringNodes == null)
                            {
                                Logger.Instance.Debug("stringNodes == null");
                                continue;
                            }

                            while (stringNodes.MoveNext())
                            {
                                string idName = stringNodes.Current.GetAttribute("ID", "");
                                string displayName = stringNodes.Current.GetAttribute("DisplayName", "");

                                DataRow newRow = dt.NewRow();
                                newRow["category"] = category.ToString();
                                // String IDs missing from the ID map still produce a row, with a
                                // null idmap.
                                if (map.ContainsKey(idName))
                                {
                                    newRow["idmap"] = map[idName].ToString();
                                }
                                else
                                {
                                    newRow["idmap"] = DBNull.Value;
                                }

                                newRow["symbolic"] = idName;
                                newRow["displayname"] = displayName;
                                newRow["lang"] = lang;
                                dt.Rows.Add(newRow);
                            }
                        }
                    }
                    else if (idmapName.Length > 0)
                    {
                        // Items with only an IdMapName give one row per map entry with null
                        // displayname and lang; the swap query treats exactly that null pair as an
                        // ID-only row.
                        foreach (KeyValuePair<string, int> pair in map)
                        {
                            string id = pair.Value.ToString();
                            string idName = pair.Key;
                            DataRow newRow = dt.NewRow();
                            newRow["category"] = category.ToString();
                            newRow["idmap"] = id;
                            newRow["symbolic"] = idName;
                            newRow["displayname"] = DBNull.Value;
                            newRow["lang"] = DBNull.Value;
                            dt.Rows.Add(newRow);
                        }
                    }
                    else
                    {
                        // Caught just below, so the item is logged and skipped like any other
                        // failing item.
                        throw new FormatException("Wrong definition: IdMapName and StrTableName are both empty.");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.WarnFormat("Unable to update L10nTmcm for {0}", nodesMap.Current.OuterXml);
                    Logger.Instance.Warn(ex);
                }
            }

            Logger.Instance.DebugFormat("RecreateTableData(): Total Rows:{0}", dt.Rows.Count);
            Logger.Instance.Debug("Starting to Bulk Copy");
            // Copies the collected rows, possibly none, into the scratch table; the explicit
            // mappings pair columns by name rather than by position.
            using (SqlBulkCopy sqlbc = new SqlBulkCopy(conn))
            {
                // A SqlException during the copy is logged and the swap below is skipped, so
                // L10NTMCM is left as it was. Any other exception is rethrown and the swap
                // never happens.
                try
                {
                    // Rows are sent to the server 1000 at a time.
                    sqlbc.BatchSize = 1000;
                    sqlbc.BulkCopyTimeout = 60; // 60 Seconds(1 minute)
                    sqlbc.DestinationTableName = "dbo.tmp_L10NTMCM_";
                    sqlbc.ColumnMappings.Add("category", "category");
                    sqlbc.ColumnMappings.Add("idmap", "idmap");
                    sqlbc.ColumnMappings.Add("symbolic", "symbolic");
                    sqlbc.ColumnMappings.Add("displayname", "displayname");
                    sqlbc.ColumnMappings.Add("lang", "lang");

                    sqlbc.WriteToServer(dt);
                    sqlbc.Close();
                }
                catch (SqlException err)
                {
                    Logger.Instance.ErrorFormat("RecreateTableData(): SQL Exception : DBResult {0} error. ", err);
                    return;
                }
                catch (Exception err)
                {
                    Logger.Instance.ErrorFormat("RecreateTableData(): Exception: {0}", err.Message);
                    throw err;
                }
            }
            Logger.Instance.Debug("End of Bulk Copy");

            Logger.Instance.Debug("Start to truncate L10NMCM and insert data");
            // Runs the swap in one transaction: if the scratch table is missing it jumps to the
            // commit without touching L10NTMCM, otherwise it empties L10NTMCM, inserts the
            // deduplicated rows in id order and drops the scratch table. Rows carrying a
            // displayname or lang are grouped by category, symbolic and lang, keeping the latest
            // values; ID-only rows, where both are null, are grouped by category, symbolic and
            // idmap, keeping the smallest id.
            string strQuCmd =
                " BEGIN TRANSACTION" +
                " IF NOT EXISTS ( SELECT ID FROM dbo.sysobjects o WHERE o.xtype in ('U') AND o.id = OBJECT_ID(N'tmp_L10NTMCM_') )" +
                " BEGIN" +
                " GOTO Stmt_End" +
                " END" +
                // Truncate L10NTMCM
                " TRUNCATE TABLE L10NTMCM" +

                // Insert data
                " INSERT INTO L10NTMCM  " +
                " SELECT category," +
                "	CASE WHEN idmap = 'a' THEN NULL " +
                "			ELSE CONVERT(INT, idmap) " +
                "	END AS idmap, 				       " +
                "	symbolic, " +
                "	displayname, " +
                "	lang 				   " +
                " FROM (   " +
                "	SELECT MAX(id) as id," +
                "			category, " +
                "			SUBSTRING( MAX( CONVERT(NCHAR(8), [id] + 10000000) + ISNULL(CONVERT(NCHAR(10), [idmap]), 'a')) , 9, 10) AS idmap,"+
                "			symbolic, " +
                "			SUBSTRING( MAX( CONVERT(NCHAR(8), [id] + 10000000) + [displayname]) , 9, 2048) AS displayname, "+
                "			lang " +
                "	FROM tmp_L10NTMCM_ " +
                "	WHERE displayname IS NOT NULL OR lang IS NOT NULL " + 
                "	GROUP BY category, symbolic, lang " +
                " UNION ALL " +

                " SELECT MIN(id), " +
                "		category, " +
                "		ISNULL(CONVERT(NCHAR(10), [idmap]), 'a'), "+
                "		symbolic, " +
                "		NULL, " +
                "		NULL " +
                " FROM tmp_L10NTMCM_ " +
                " WHERE displayname IS NULL AND lang IS NULL " +
                " GROUP BY category, symbolic, idmap " +
                " ) AS B  " +
                " ORDER BY B.id " +

                " DROP TABLE tmp_L10NTMCM_" +

                " Stmt_End:" +
                " COMMIT TRANSACTION";

            // In each text group the values from the row with the highest id win: id + 10000000
            // becomes an 8-character prefix, so ids 5 and 12 give "10000005" and "10000012", MAX
            // over prefix plus value picks the id-12 string, and SUBSTRING from position 9 strips
            // the prefix. The prefix stays 8 digits, and string order matches id order, while id
            // is below 90000000. A null idmap travels as 'a' and is turned back into NULL by the
            // outer CASE.
            SqlCommand cmdQu = new SqlCommand();
            cmdQu.Connection = conn;
            cmdQu.CommandType = CommandType.Text;
            cmdQu.CommandText = strQuCmd;
            // No transaction is opened from C#; the BEGIN and COMMIT inside the batch cover the
            // truncate, the insert and the drop.
            cmdQu.ExecuteNonQuery();
        }

        /// <summary>
        /// Empties L10nTMCM outright; any failure, such as a missing or closed connection, is
        /// rethrown with the original as the inner exception.
        /// </summary>
        public void ClearOldTableData(SqlConnection conn)
        {
            try
            {
                new SqlCommand("TRUNCATE TABLE L10nTMCM", conn).ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Unable to TRUNCATE L10n string table"), ex);
            }
        }

        /// <summary>
        /// Applies the XML to the live L10nTMCM table without rebuilding it: matching rows are
        /// updated or kept, missing ones are inserted, and nothing is deleted. A failing item is
        /// logged and the remaining items still run.
        /// </summary>
        public void Update(SqlConnection conn)
        {
            if (conn == null)
                throw new ArgumentNullException();

            XPathNodeIterator nodesMap = m_xIdMap.CreateNavigator().Select("//TableMapping/Item");
            if (nodesMap == null)
                return;

            while (nodesMap.MoveNext())
            {
                try
                {
                    int category = int.Parse(nodesMap.Current.GetAttribute("Category", ""));
                    string idmapName = nodesMap.Current.GetAttribute("IdMapName", "");
                    string stringTableName = nodesMap.Current.GetAttribute("StrTableName", "");

                    // StrTableName takes precedence: when both names are set, the ID map only
                    // fills idmap on string rows, and map entries with no matching string get no
                    // row.
                    if (stringTableName.Length > 0)
                    {
                        updateStringTable(conn, category, idmapName, stringTableName);
                    }
                    else if (idmapName.Length > 0)
                    {
                        updateIdMappingTable(conn, category, idmapName);
                    }
                    else
                    {
                        throw new FormatException("Wrong definition: IdMapName and StrTableName are both empty.");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Instance.WarnFormat("Unable to update L10nTmcm for {0}", nodesMap.Current.OuterXml);
                    Logger.Instance.Warn(ex);
                }
            }
        }

        /// <summary>
        /// Inserts one row per map entry unless a row with the same category, idmap and symbolic
        /// already exists, so running it again leaves the table unchanged.
        /// </summary>
        private void updateIdMappingTable(SqlConnection conn, int category, string idMapName)
        {
            using (IdMappingUpdater updater = new IdMappingUpdater(category, conn))
            {
                foreach (KeyValuePair<string, int> pair in new IdMapping(idMapName, m_xIdMap))
                {
                    string idName = pair.Key;
                    int id = pair.Value;
                    updater.Update(id, idName);
                }
            }
        }

        /// <summary>
        /// Each String element becomes one upsert through the walker's event. An exception from the
        /// updater stops Go partway through and ends this item, and the using block still disposes
        /// the command.
        /// </summary>
        private void updateStringTable(SqlConnection conn, int category, string idMapName, string strTblName)
        {
            using (StringTableUpdater updater = new StringTableUpdater(
                                                idMapName.Length > 0 ? new IdMapping(idMapName, m_xIdMap) : new Dictionary<string, int>(),
                                                category,
                                                conn))
            {
                StringTableWalker walker = new StringTableWalker(strTblName, m_xStrTbl);
                walker.OnStringItemFound += updater.OnStringItemFound;
                walker.Go();
            }
        }
    }

    /// <summary>
    /// Holds one parameterised command reused for every map entry; the category is fixed at
    /// construction and only idmap and symbolic change per call.
    /// </summary>
    internal class IdMappingUpdater : IDisposable
    {
        readonly SqlCommand m_cmd;

        public IdMappingUpdater(int category, SqlConnection conn)
        {
            m_cmd = new SqlCommand();
            m_cmd.Connection = conn;
            m_cmd.CommandType = CommandType.Text;
            // Inserts only when no row with the same category, idmap and symbolic exists;
            // displayname and lang are not supplied on the inserted row.
            m_cmd.CommandText = "if not exists(select top 1 * from L10nTMCM where category=@cat and idmap=@idmap and symbolic=@sym) insert into L10nTMCM (category, idmap, symbolic) values (@cat, @idmap, @sym)";
            m_cmd.Parameters.Add(new SqlParameter("@cat", category));
            m_cmd.Parameters.Add(new SqlParameter("@idmap", SqlDbType.Int));
            m_cmd.Parameters.Add(new SqlParameter("@sym", SqlDbType.VarChar));
        }

        public void Update(int idmap, string symbolicName)
        {
            m_cmd.Parameters["@idmap"].Value = idmap;
            m_cmd.Parameters["@sym"].Value = symbolicName;
            m_cmd.ExecuteNonQuery();
        }

        public void Dispose()
        {
            m_cmd.Dispose();
        }
    }

    /// <summary>
    /// Upserts one string per call, keyed by symbolic, category and lang, with idmap taken from the
    /// ID map or set to null. Neither argument may be null, and the dictionary is kept by
    /// reference.
    /// </summary>
    internal class StringTableUpdater : IDisposable
    {
        readonly Dictionary<string, int> m_idMap;
        readonly SqlCommand m_cmd;

        public StringTableUpdater(Dictionary<string, int> idMap, int category, SqlConnection conn)
        {
            if (idMap == null || conn == null)
                throw new ArgumentNullException();

            m_idMap = idMap;
            m_cmd = initSqlCommand(category, conn);
        }

        private static SqlCommand initSqlCommand(int category, SqlConnection conn)
        {
            // If a row for this symbolic, category and lang exists, its displayname and idmap are
            // overwritten; otherwise a full row is inserted. The existence check and the write are
            // separate statements in one batch.
            SqlCommand cmd = new SqlCommand(
                "if exists (select top 1 id from L10nTMCM where symbolic=@sym and category=@cat and lang=@lang) " +
                "update L10nTMCM set displayname=@displayname, idmap=@idmap where symbolic=@sym and category=@cat and lang=@lang " +
                "else insert into L10nTMCM (category, idmap, symbolic, displayname, lang) " +
                        "values (@cat, @idmap, @sym, @displayname, @lang)",
                conn);
            cmd.Parameters.Add(new SqlParameter("@cat", SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@idmap", SqlDbType.Int));
            cmd.Parameters.Add(new SqlParameter("@lang", SqlDbType.VarChar));
            cmd.Parameters.Add(new SqlParameter("@displayname", SqlDbType.NVarChar));
            cmd.Parameters.Add(new SqlParameter("@sym", SqlDbType.VarChar));
            // Only the category is set here; the other parameters are filled per string in
            // OnStringItemFound.
            cmd.Parameters["@cat"].Value = category;

            return cmd;
        }

        /// <summary>
        /// Called by StringTableWalker for each String element. Any database error is wrapped with
        /// the id, language and display name and rethrown, which stops the walk for the current
        /// table name.
        /// </summary>
        public void OnStringItemFound(string idName, string lang, string displayName)
        {
            try
            {
                if (m_idMap.ContainsKey(idName))
                {
                    m_cmd.Parameters["@idmap"].Value = m_idMap[idName];
                }
                else
                {
                    m_cmd.Parameters["@idmap"].Value = DBNull.Value;
                }

                m_cmd.Parameters["@sym"].Value = idName;
                m_cmd.Parameters["@lang"].Value = lang;
                m_cmd.Parameters["@displayname"].Value = displayName;
                m_cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format(
                    "Unable to update L10n string table: id:{0}, lang:{1}, displayname:{2}",
                    idName, lang, displayName), ex);
            }
        }

        public void Dispose()
        {
            m_cmd.Dispose();
        }
    }

    /// <summary>
    /// Reads the MapItem entries of one named IDMappingTable into a Name-to-ID dictionary. For
    /// duplicate names the first ID seen is kept, a non-numeric ID throws FormatException out of
    /// the constructor, and a name that matches nothing gives an empty map.
    /// </summary>
    internal class IdMapping: Dictionary<string, int>
    {
        public IdMapping(string tableName, XPathDocument xIdMap)
        {
            if (tableName == null || xIdMap == null)
                throw new ArgumentNullException();

            string xpathStr = string.Format("//Category[@Type='SLF_PRODUCT_TVCS']/IDMappingTable[@Name='{0}']/MapItem", tableName);
            XPathNodeIterator items = xIdMap.CreateNavigator().Select(xpathStr);
            if (items == null)
                return;

            while (items.MoveNext())
            {
                string name = items.Current.GetAttribute("Name", "");
                int id = int.Parse(items.Current.GetAttribute("ID", ""));

                if (!this.ContainsKey(name))
                    this.Add(name, id);
            }
        }
    }

    /// <summary>
    /// Walks every StringTable of the given name that sits under a Language element and raises
    /// OnStringItemFound with each String's ID, the language and its DisplayName; it writes nothing
    /// itself.
    /// </summary>
    internal class StringTableWalker
    {
        string m_tableName;
        XPathDocument m_xStrTbl;

        public event StringItemHandler OnStringItemFound;

        public StringTableWalker(string tableName, XPathDocument xStrTbl)
        {
            if (tableName == null || xStrTbl == null)
                throw new ArgumentNullException();

            m_tableName = tableName;
            m_xStrTbl = xStrTbl;
        }

        public void Go()
        {
            XPathNodeIterator tableNodes = m_xStrTbl.CreateNavigator().Select(
                                                string.Format("//Category[@Type='SLF_PRODUCT_TVCS']/StringTable[@Name='{0}']", m_tableName));

            if (tableNodes == null) return;

            while (tableNodes.MoveNext())
            {
                // As in RecreateTableData, tables whose grandparent is not a Language element are
                // skipped.
                XPathNavigator langNode = tableNodes.Current.SelectSingleNode("../..");

                if (!langNode.LocalName.Equals("Language"))
                    continue;

                string lang = langNode.GetAttribute("Type", "");

                XPathNodeIterator stringNodes = tableNodes.Current.SelectChildren("String", "");
                if (stringNodes == null) continue;

                while (stringNodes.MoveNext())
                {
                    string idName = stringNodes.Current.GetAttribute("ID", "");
                    string displayName = stringNodes.Current.GetAttribute("DisplayName", "");

                    raiseStringItemFoundEvent(idName, lang, displayName);
                }
            }
        }

        private void raiseStringItemFoundEvent(string idName, string lang, string displayName)
        {
            // With no subscriber the walk still runs but has no effect.
            if (OnStringItemFound != null)
                OnStringItemFound(idName, lang, displayName);
        }
    }

    /// <summary>
    /// Signals four named, system-wide auto-reset events, waking processes that wait on them; the
    /// four handles are created once, when the class is first used.
    /// </summary>
    public class NotificationEvent
    {
        public const string ALERT_TRIGGER = "TMCM_VOA_EVT";
        public const string EVENT_TRIGGER = "TMCM_ELA_EVT";
        public const string CAS_ALERT_TRIGGER = "TMCM_CAS_VOA_EVT";
        public const string CAS_EVENT_TRIGGER = "TMCM_CAS_ELA_EVT";

        private static System.Threading.EventWaitHandle m_alertEvt;
        private static System.Threading.EventWaitHandle m_eventEvt;

        private static System.Threading.EventWaitHandle m_casAlertEvt;
        private static System.Threading.EventWaitHandle m_casEventEvt;

        static NotificationEvent()
        {
            m_alertEvt = initEvent(ALERT_TRIGGER);
            m_eventEvt = initEvent(EVENT_TRIGGER);
            m_casAlertEvt = initEvent(CAS_ALERT_TRIGGER);
            m_casEventEvt = initEvent(CAS_EVENT_TRIGGER);
        }

        /// <summary>
        /// The name makes the event shared across processes: it is created unsignalled, or opened
        /// if it already exists. A failure is logged and gives null, so the class still loads and
        /// later triggers of that event only report false.
        /// </summary>
        private static System.Threading.EventWaitHandle initEvent(string evtName)
        {
            try
            {
                return new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.AutoReset, evtName);
            }
            catch (Exception ex)
            {
                Logger.Instance.WarnFormat("Unable to create event : {0}. Event notification may not succeed.", evtName);
                Logger.Instance.Warn("Reason", ex);
                return null;
            }
        }

        /// <summary>
        /// Set on an auto-reset event releases one waiter and resets, or stays signalled until a
        /// waiter arrives.
        /// </summary>
        private static bool Trigger(System.Threading.EventWaitHandle evt)
        {
            if (evt == null)
            {
                Logger.Instance.WarnFormat("Unable to access event : {0}. Event notification may not succeed.", "null");
                return false;
            }
            return evt.Set();
        }

        /// <summary>
        /// Uses &amp;= rather than &amp;&amp;, so all four events are set even when an earlier one
        /// fails; the result is true only if every Set succeeded.
        /// </summary>
        public static bool TriggerAll()
        {
            bool ok = Trigger(m_alertEvt);
            ok &= Trigger(m_eventEvt);
            ok &= Trigger(m_casAlertEvt);
            ok &= Trigger(m_casEventEvt);
            return ok;
        }

    }
}
