/*
 * Builds SQL search text from inventory criteria definitions and looks up display strings for
 * them. ConvertLeafObjectToSQLObject turns a leaf's attribute dictionary into a CriteriaSQLInfo.
 * Leaves with table or "sql" sources then go to GenerateSQLStmt, which keeps one SQLStmtInfo per
 * join source in a caller-owned dictionary pool. Leaves with "function" sources go to
 * GenerateSQLFunctionStmt, which appends one statement per leaf to a caller-owned list.
 * GenerateSingleSQLStmt runs last: it joins the pooled pieces with INTERSECT or UNION and may move
 * some function statements into a cache list. GetSQLWhereCriteria builds each single-value
 * condition, and the two GetUI methods read the criteria string-table category and fall back to
 * the ID.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace AlmeZo.CALLEDOR.CmdProcessor.NET.CmdHandler.Inventory
{
    /// <summary>
    /// All members are static. Beyond the logger and the category name, state lives only in the
    /// pools the caller passes in, so those pools must be filled before GenerateSingleSQLStmt reads
    /// them.
    /// </summary>
    public class XMLCriteriaDefinitionHelper
    {
        /// <summary>
        /// Receives the conversion errors, the per-value parameter traces and the finished function
        /// statements written by the methods below.
        /// </summary>
        private static readonly ILog m_log = LogManager.GetLogger(typeof(XMLCriteriaDefinitionHelper));
        
        /// <summary>
        /// The category string table represents the criteria part.
        /// </summary>
        private static string m_strCriteriaStringCategory = "UserCentralCriteriaInfo";

        /// <summary>
        /// Load the ID string table through primary key.
        /// </summary>
        public static string GetUIString(string strID)
        {
            // The empty string is returned unchanged for a null or empty ID, and no table lookup
            // is made in that case.
            string strResult = string.Empty;
            if (string.IsNullOrEmpty(strID))
            {
                return strResult;
            }

            // The lookup is always made in the criteria category held in
            // m_strCriteriaStringCategory, never in a category chosen by the caller.
            strResult = StringTableUtility.Instance.GetDisplayNameByID(m_strCriteriaStringCategory, strID);
            // A missing or empty display name falls back to the raw ID, so an ID with no entry,
            // such as "OS", is shown as "OS" rather than blank.
            if (string.IsNullOrEmpty(strResult))
            {
                return strID;
            }
            else
            {
                return strResult;
            }
        }

        /// <summary>
        /// Get the default naStr for "NA".
        /// </summary>
        public static string GetUIDefaultNAString()
        {
            // Same lookup-with-fallback rule as GetUIString, but with the fixed "NA" key, so the
            // result is never empty.
            string strID = "NA";
            string strResult = StringTableUtility.Instance.GetDisplayNameByID(m_strCriteriaStringCategory, strID);
            if (string.IsNullOrEmpty(strResult))
            {
                return strID;
            }
            else
            {
                return strResult;
            }
        }

        /// <summary>
        /// Convert the XML leaf object to SQL object.
        /// </summary>
        public static CriteriaSQLInfo ConvertLeafObjectToSQLObject(Dictionary<string, string> dictXmlAttrObject)
        {
            CriteriaSQLInfo sqlObject = null;
            // The four keys id, source, sourceType and joinfield are required, and null is
            // returned if any one is missing. Note that "id" is checked but never read below.
            if ((null == dictXmlAttrObject) ||
                !dictXmlAttrObject.ContainsKey("id") ||
                !dictXmlAttrObject.ContainsKey("source") ||
                !dictXmlAttrObject.ContainsKey("sourceType") ||
                !dictXmlAttrObject.ContainsKey("joinfield"))
            {
                return null;
            }

            // The keys read without a check were already verified above. The keys checked inside
            // are optional: when absent, those fields keep their defaults, and GenerateSQLStmt
            // treats an empty whereType as "no condition".
            try
            {
                sqlObject = new CriteriaSQLInfo();
                sqlObject.joinSource = dictXmlAttrObject["source"];
                sqlObject.sourceType = dictXmlAttrObject["sourceType"];
                if (dictXmlAttrObject.ContainsKey("sql"))
                {
                    sqlObject.joinSourceSQL = dictXmlAttrObject["sql"];
                }
                sqlObject.joinField = dictXmlAttrObject["joinfield"];
                if (dictXmlAttrObject.ContainsKey("wherefield"))
                {
                    sqlObject.wherefield = dictXmlAttrObject["wherefield"];
                }
                if (dictXmlAttrObject.ContainsKey("wheretype"))
                {
                    sqlObject.whereType = dictXmlAttrObject["wheretype"];
                }
                if (dictXmlAttrObject.ContainsKey("conditionType"))
                {
                    sqlObject.conditionType = dictXmlAttrObject["conditionType"];
                }
            }
            catch(Exception e)
            {
                // The method name and exception message are logged, and null is returned, the same
                // result as for missing keys, so callers see both cases only as null.
                m_log.ErrorFormat("__CmdHandler_Inventory__: {0}: Exception = {1}", MethodInfo.GetCurrentMethod().Name, e.Message);
                sqlObject = null;
            }
            

            return sqlObject;
        }

        /// <summary>
        /// Generate the tmp-table info through the leaf object.
        /// </summary>
        public static InventoryGenericError GenerateSQLStmt(ArrayList arrayValueList, CriteriaSQLInfo sqlItem, Dictionary<string, SQLStmtInfo> dictTablePool, CriteriaSQLInfo sqlPrevItem)
        {
            // Stays Success unless a value entry is not an ArrayList. Even then, the criteria
            // built before that entry are still merged and stored below.
            InventoryGenericError errResult = InventoryGenericError.Success;

            // initialize the variables.
            SQLStmtInfo tableInfo = null;
            ArrayList haveValueArray = null;
            object objValue = null;
            string strWhereCriteria = string.Empty;

            // check the parameter validation.
            if (null == arrayValueList || null == sqlItem)
            {
                // Only these two arguments are checked. dictTablePool is used directly by the
                // lookup below.
                return InventoryGenericError.IncorrectParameter;
            }

            // can not support the function source type.
            if (sqlItem.sourceType.Equals("function"))
            {
                // Function sources are handled only by GenerateSQLFunctionStmt, so they are
                // rejected here to keep the two pools apart.
                return InventoryGenericError.UnknownError;
            }

            // get the tmp-table info from dictionary.
            if (dictTablePool.ContainsKey(sqlItem.joinSource))
            {
                // SQLStmtInfo is a reference type, since it can hold null, so changes below go
                // straight into the pooled entry. Several leaves on one join source therefore add
                // to one statement.
                tableInfo = dictTablePool[sqlItem.joinSource];
            }
            else
            {
                // A fresh entry has no select statement yet. It is added to the pool at the end of
                // the method.
                tableInfo = new SQLStmtInfo();
            }

            // generate where criteria for search value
            for (int i = 0; i < arrayValueList.Count; i++)
            {
                // make sure that the input is array-list type.
                objValue = arrayValueList[i];
                // Each outer element must itself be an ArrayList, and its elements are the search
                // values of one value group.
                if (typeof(ArrayList) != objValue.GetType())
                {
                    m_log.DebugFormat("__CmdHandler_Inventory__: Incorrect value of parameters. Value's type = {0}", objValue.GetType());
                    errResult = InventoryGenericError.IncorrectParameter;
                    break;
                }

                // get the first element to identify this is have value or no value.
                haveValueArray = (ArrayList)arrayValueList[i];
                // An empty group means "no value" and adds nothing to the where text, but later
                // groups are still processed.
                if (haveValueArray.Count == 0)
                {
                    continue;

                }

                // debug the input parameter
                for (int j = 0; j < haveValueArray.Count; j++)
                {
                    m_log.DebugFormat("__CmdHandler_Inventory__: Parameter's value = {0}", haveValueArray[j]);
                }

                // generate the select stmt
                if(string.IsNullOrEmpty(tableInfo.selectStmt))
                {
                    tableInfo.joinSourceName = sqlItem.joinSource;

                    // For an "sql" source, with joinField "Id", joinSourceSQL "SELECT Id FROM X"
                    // and joinSource "T", the result is "SELECT Id AS GUID FROM (SELECT Id FROM X)
                    // AS T ". Every other source type is read as a table name and gets the SQL
                    // Server WITH(NOLOCK) hint.
                    if (sqlItem.sourceType.Equals("sql"))
                    {
                        tableInfo.selectStmt = string.Format("SELECT {0} AS GUID FROM ({1}) AS {2} ",
                                                              sqlItem.joinField,
                                                              sqlItem.joinSourceSQL,
                                                              sqlItem.joinSource);
                    }
                    else
                    {
                        tableInfo.selectStmt = string.Format("SELECT {0} AS GUID FROM {1} WITH(NOLOCK) ",
                                                              sqlItem.joinField,
                                                              sqlItem.joinSource);
                    }
                }

                // generate the where criteria
                if (!string.IsNullOrEmpty(sqlItem.whereType))
                {
                    // Only the first element of each group is used as the search value, and it
                    // must be a string for this cast to succeed.
                    string strTmpWhereCriteria = GetSQLWhereCriteria(sqlItem.whereType,
                                                                     sqlItem.conditionType,
                                                                     sqlItem.joinSource,
                                                                     sqlItem.wherefield,
                                                                     (String)haveValueArray[0]);

                    // An empty result means the where type is not supported, and that group adds
                    // no condition.
                    if (!string.IsNullOrEmpty(strTmpWhereCriteria))
                    {
                        if (string.IsNullOrEmpty(strWhereCriteria))
                        {
                            // Groups within one call are ORed. For values a and b the text becomes
                            // "(cond a) OR (cond b)".
                            strWhereCriteria = string.Format("({0})", strTmpWhereCriteria);
                        }
                        else
                        {
                            strWhereCriteria = string.Format("{0} OR ({1})", strWhereCriteria, strTmpWhereCriteria);
                        }
                    }
                }
            }

            // merge the where criteria
            if (!string.IsNullOrEmpty(strWhereCriteria))
            {
                // The first call on a source yields "WHERE ((a) OR (b))". A later call on the same
                // source appends " AND ((c))", so a leaf's own values are ORed while separate
                // leaves on one source are ANDed.
                if (string.IsNullOrEmpty(tableInfo.whereStmt))
                {
                    tableInfo.whereStmt = string.Format("WHERE ({0})", strWhereCriteria);
                }
                else
                {
                    tableInfo.whereStmt = string.Format("{0} AND ({1})", tableInfo.whereStmt, strWhereCriteria);
                }
            }

            // add / update into dictionary.
            if (null != dictTablePool && null != tableInfo && !dictTablePool.ContainsKey(tableInfo.joinSourceName))
            {
                // Entries taken from the pool are already present, so only a newly created entry
                // is added, keyed by the join source name set above.
                dictTablePool.Add(tableInfo.joinSourceName, tableInfo);
            }

            return errResult;
        }

        /// <summary>
        /// Generate the function lsit for each leaf cricteria.
        /// </summary>
        public static InventoryGenericError GenerateSQLFunctionStmt(ArrayList arrayValueList, CriteriaSQLInfo sqlItem, List<string> listFunctionPool)
        {
            // Only a non-ArrayList value group changes this. That group stops the loop, but any
            // statement built so far is still added to the pool.
            InventoryGenericError errResult = InventoryGenericError.Success;

            // initialize the variables.
            SQLStmtInfo tableInfo = new SQLStmtInfo();
            ArrayList haveValueArray = null;
            object objValue = null;
            string strWhereCriteria = string.Empty;
            string strSelectCriteria = string.Empty;

            // check the parameter validation.
            if (null == arrayValueList || null == sqlItem)
            {
                // listFunctionPool is not checked here and is used directly when a statement is
                // produced.
                return InventoryGenericError.IncorrectParameter;
            }

            // support the function source type.
            if (!(sqlItem.sourceType.Equals("function")))
            {
                // This is the reverse of GenerateSQLStmt's check: only "function" sources are
                // accepted here.
                return InventoryGenericError.UnknownError;
            }

            // generate the function tmp name.
            string strFunctionName = string.Format("{0}_tmp", sqlItem.joinSource);

            // generate where criteria for search value
            for (int i = 0; i < arrayValueList.Count; i++)
            {
                // make sure that the input is array-list type.
                objValue = arrayValueList[i];
                // Same value-group shape as GenerateSQLStmt: each outer element must be an
                // ArrayList of search values.
                if (typeof(ArrayList) != objValue.GetType())
                {
                    m_log.DebugFormat("__CmdHandler_Inventory__: Incorrect value of parameters. Value's type = {0}", objValue.GetType());
                    errResult = InventoryGenericError.IncorrectParameter;
                    break;
                }

                // get the first element to identify this is have value or no value.
                haveValueArray = (ArrayList)arrayValueList[i];
                // An empty group produces no function call and adds nothing to the statement.
                if (haveValueArray.Count == 0)
                {
                    continue;

                }

                // debug the input parameter
                for (int j = 0; j < haveValueArray.Count; j++)
                {
                    m_log.DebugFormat("__CmdHandler_Inventory__: Parameter's value = {0}", haveValueArray[j]);
                }

                // generate function SQL stmt.
                string strValue = string.Format("{0}", sqlItem.joinSourceSQL);
                StringBuilder functionSb = new StringBuilder();
                // ToArray with typeof(string) needs every element of the group to be a string.
                string[] searchValueAry = (string[])haveValueArray.ToArray(typeof(string));

                for (int j = 0; j < searchValueAry.Length; j++)
                {
                    // Single quotes are doubled before substitution. With the pattern "fn('{0}')"
                    // and the value O'Neil, the output is "fn('O''Neil')".
                    searchValueAry[j] = searchValueAry[j].Replace("'", "''");
                }

                // A string[] converts to the params object[] argument, so each array element fills
                // its own placeholder instead of the whole array filling {0}.
                functionSb.AppendFormat(strValue, searchValueAry);

                // merged the whole function stmt.
                if (string.IsNullOrEmpty(tableInfo.selectStmt))
                {
                    // The first group starts the statement, for example "SELECT Id AS GUID FROM
                    // fn('a') ".
                    tableInfo.selectStmt = string.Format("SELECT {0} AS GUID FROM {1} ",
                                                         sqlItem.joinField,
                                                         functionSb);
                }
                else
                {
                    // Each later group is UNIONed on, so a leaf matches if any of its value groups
                    // matches.
                    tableInfo.selectStmt = string.Format("{0} UNION SELECT {1} AS GUID FROM {2} ",
                                                         tableInfo.selectStmt,
                                                         sqlItem.joinField,
                                                         functionSb);
                }
            }

            if (!string.IsNullOrEmpty(tableInfo.selectStmt))
            {
                // At most one statement is pooled per call, and nothing is pooled when all groups
                // were empty.
                listFunctionPool.Add(tableInfo.selectStmt);
            }

            // The finished statement, or null or empty when nothing was built, is logged at debug
            // level.
            m_log.DebugFormat("__CmdHandler_Inventory__: GenerateSQLFunctionStmt SQL statement = {0}", tableInfo.selectStmt);

            return errResult;
        }

        /// <summary>
        /// Generate the final SQL.
        /// </summary>
        public static InventoryGenericError GenerateSingleSQLStmt(Dictionary<string, SQLStmtInfo> dictTablePool, List<string> listFunctionPool, Boolean IsIntersect, ref string strSQLStmt,ref List<string> listCacheFunctionPool)
        {
            // Accumulates the combined query before the final DISTINCT wrapper is added.
            string queryTmpStmt = string.Empty;
            
            
            // Never reassigned, so every call that passes the null check returns Success, even
            // when strSQLStmt stays empty.
            InventoryGenericError errResult = InventoryGenericError.Success;

            // check the input parameter.
            if (null == dictTablePool || null == listFunctionPool)
            {
                // A null listCacheFunctionPool is allowed, because it is created on demand further
                // down.
                return InventoryGenericError.IncorrectParameter;
            }

            // The output is cleared first, so an empty string means that no criteria produced any
            // SQL.
            strSQLStmt = string.Empty;

            // merge the non-function criteria part.
            if (dictTablePool.Count > 0)
            {
                string strTmpSelectSQL = string.Empty;
                // Entries are joined in the dictionary's enumeration order. The first is used bare
                // and later ones are parenthesized, giving "A INTERSECT (B) INTERSECT (C)" when
                // IsIntersect is set and UNION otherwise.
                foreach (KeyValuePair<string, SQLStmtInfo> entry in dictTablePool)
                {
                    // This reads the same value as entry.Value, and null entries are skipped.
                    SQLStmtInfo tableInfo = dictTablePool[entry.Key];
                    if (null != tableInfo)
                    {
                        if (string.IsNullOrEmpty(strTmpSelectSQL))
                        {
                            // Select and where are concatenated with no separator, which relies on
                            // the trailing space in selectStmt.
                            strTmpSelectSQL = string.Format("{0}{1}", tableInfo.selectStmt, tableInfo.whereStmt);
                         }
                        else
                        {
                            if(IsIntersect)
                            {
                                strTmpSelectSQL = string.Format("{0} INTERSECT ({1}{2})", strTmpSelectSQL, tableInfo.selectStmt, tableInfo.whereStmt);
                            }
                            else
                            {
                                strTmpSelectSQL = string.Format("{0} UNION ({1}{2})", strTmpSelectSQL, tableInfo.selectStmt, tableInfo.whereStmt);
                            }
                        }
                    }
                }

                if (!string.IsNullOrEmpty(strTmpSelectSQL))
                {
                    queryTmpStmt = string.Format("{0}", strTmpSelectSQL);
                }
            }
            // function sql version
            int intBreakPoint = -1;
            // At most two function statements are merged here. The split below decides which
            // others go to the cache list.
            if (listFunctionPool.Count > 0)
            {
                // With one statement, or more than two, only statement 0 is merged, either used
                // alone or combined with the table query.
                if (listFunctionPool.Count == 1 || listFunctionPool.Count > 2)
                {
                    if (string.IsNullOrEmpty(queryTmpStmt))
                    {
                        queryTmpStmt = string.Format("{0}",
                                                     listFunctionPool[0]);
                    }
                    else
                    {
                        
                        if(IsIntersect)
                        {
                            queryTmpStmt = string.Format("({0}) INTERSECT ({1})",
                                                     queryTmpStmt,
                                                     listFunctionPool[0]);
                        }
                        else
                        {
                            queryTmpStmt = string.Format("({0}) UNION ({1})",
                                                     queryTmpStmt,
                                                     listFunctionPool[0]);
                        }
                        
                    }

                    // With more than two statements, statements 1 and onward go to the cache. For
                    // example, with four, statement 0 is merged and statements 1 to 3 are cached.
                    if (listFunctionPool.Count > 2)
                    {
                        intBreakPoint = 1;
                    }
                }
                else if (listFunctionPool.Count == 2)
                {
                    // With exactly two statements and no table query, both are merged with each
                    // other.
                    if (string.IsNullOrEmpty(queryTmpStmt))
                    {
                        if(IsIntersect)
                        {
                            queryTmpStmt = string.Format("({0}) INTERSECT ({1})",
                                                     listFunctionPool[0],
                                                     listFunctionPool[1]);
                        }
                        else
                        {
                            queryTmpStmt = string.Format("({0}) UNION ({1})",
                                                     listFunctionPool[0],
                                                     listFunctionPool[1]);
                        }
                        
                    }
                    else
                    {
                        // With exactly two statements and a table query, neither is merged and
                        // both go to the cache, starting at index 0.
                        intBreakPoint = 0;
                    }
                }
            }
            // When intBreakPoint has been set, the count check holds in both cases: index 1 with
            // more than two statements, and index 0 with two.
            if (intBreakPoint >= 0 && listFunctionPool.Count > intBreakPoint + 1)
            {
                // The list is passed by ref, so a caller passing null receives a new list. An
                // existing list is appended to and not cleared.
                if(null == listCacheFunctionPool)
                {
                    listCacheFunctionPool = new List<string>();
                }
                for (int i = intBreakPoint; i < listFunctionPool.Count;i++ )
                {
                    listCacheFunctionPool.Add(listFunctionPool[i]);
                
                }
            }

            if (!string.IsNullOrEmpty(queryTmpStmt))
            {
                // The result is wrapped so duplicate GUIDs from unioned parts collapse to one, for
                // example "SELECT DISTINCT GUID FROM ((T) INTERSECT (F0)) AS SearchTemp".
                strSQLStmt = string.Format("SELECT DISTINCT GUID FROM ({0}) AS SearchTemp",
                                            queryTmpStmt);
            }
         
            return errResult;
        }

        /// <summary>
        /// A sql statement generator to create where statement in sql statement..
        /// </summary>
        public static string GetSQLWhereCriteria(string strWhereType, string strConditionType, string strTempTable, string strWhereField, string strSearchValue)
        {
            // Stays empty for unsupported where types, and GenerateSQLStmt then drops the
            // condition.
            string strWhereCriteria = string.Empty;

            m_log.DebugFormat("__CmdHandler_Inventory__: strSearchValue original = {0}", strSearchValue);

            // use double '' to replace ' to prevent sql injection
            if (!string.IsNullOrEmpty(strSearchValue))
            {
                // For example, O'Neil becomes O''Neil. A null or empty value is left as it is.
                strSearchValue = strSearchValue.Replace("'", "''");
                m_log.DebugFormat("__CmdHandler_Inventory__: strSearchValue new = {0}", strSearchValue);
            }

            // generate search criteria
            switch (strWhereType)
            {
                // For a "nonstring" condition, a value that parses as a decimal is written
                // unquoted in invariant form. With NumberStyles.Float, "1e3" gives "T.F = 1000".
                // Every other value is quoted.
                case "equal":
                    {
                        decimal decSearchValue;
                        if (string.Equals(strConditionType, "nonstring") &&
                            decimal.TryParse(strSearchValue, NumberStyles.Float, CultureInfo.InvariantCulture, out decSearchValue))
                        {
                            strWhereCriteria = string.Format("{0}.{1} = {2}", strTempTable, strWhereField, decSearchValue.ToString(CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            strWhereCriteria = string.Format("{0}.{1} = '{2}'", strTempTable, strWhereField, strSearchValue);
                        }
                        break;
                    }
                // Builds a full-text CONTAINS prefix search on the bare field, without the table
                // prefix that the other branches use. For the value 17 it yields contains (F,
                // '"17*"').
                case "contains":
                    {
                        // Query like below:
                        // select OS_AppName
                        // from OS_AppName
                        // where (contains (OS_AppName,'\"17*\"'))
                        strWhereCriteria = string.Format("contains ({0}, '\"{1}*\"')", strWhereField, strSearchValue);
                        break;
                    }
                // "[" is escaped first so that the brackets added for "_" and "%" are not escaped
                // again. The value 50%_a becomes 50[%][_]a, giving "T.F like '%50[%][_]a%'".
                case "like":
                    {
                        // for [%_] part
                        // % and _ is wild card for MSSQL and otherDB
                        // ref = http://msdn.microsoft.com/zh-cn/library/ms179859.aspx#UnderstandWildcards
                        strSearchValue = strSearchValue.Replace("[", "[[]");
                        strSearchValue = strSearchValue.Replace("_", "[_]");
                        strSearchValue = strSearchValue.Replace("%", "[%]");
                        strWhereCriteria = string.Format("{0}.{1} like '%{2}%'", strTempTable, strWhereField, strSearchValue);
                        break;
                    }
                // Same escaping as "like", but only a trailing wildcard is added, so it matches
                // values that start with the search text.
                case "prelike":
                    {
                        // for [%_] part
                        // % and _ is wild card for MSSQL and otherDB
                        // ref = http://msdn.microsoft.com/zh-cn/library/ms179859.aspx#UnderstandWildcards
                        strSearchValue = strSearchValue.Replace("[", "[[]");
                        strSearchValue = strSearchValue.Replace("_", "[_]");
                        strSearchValue = strSearchValue.Replace("%", "[%]");
                        strWhereCriteria = string.Format("{0}.{1} like '{2}%'", strTempTable, strWhereField, strSearchValue);
                        break;
                    }
                // Any other where type, including null, falls through here and leaves the criteria
                // empty.
                default:
                    {
                        // not support.
                        break;
                    }
            }

            // Returns the single condition, which GenerateSQLStmt wraps in parentheses and ORs
            // with the others.
            return strWhereCriteria;
        }
    }
}
