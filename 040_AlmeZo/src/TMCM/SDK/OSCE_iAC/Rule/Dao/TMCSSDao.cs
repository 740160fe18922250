/*
 * Queries application-tree and grayware nodes through stored procedures and converts each returned
 * row into a model object. Every method builds an "@"-prefixed parameter dictionary and calls
 * SqlUtility.GetDataTable. It reads the status from the first row and converts rows only when that
 * status is SUCCESS. Parent chains come from a second procedure, sp_GetParentTreeNode: SearchNode
 * calls it once per row and GetNode at most once per call, while GetGraySWNode decodes only the
 * direct parent from its own row. Every exception is caught and turned into SQL_EXCEPTION, and the
 * out list is created before any query, so callers always receive a list object.
 */
using log4net;

using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Text;

using AlmeZo.TMCM.SDK.OSCE_iAC.Constants;
using AlmeZo.TMCM.SDK.OSCE_iAC.Error;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Rule.Dao
{
    /// <summary>
    /// Reads the application tree and grayware list from stored procedures; selectors are stored as
    /// Base64 of UTF-8 JSON arrays and decoded on read.
    /// </summary>
    public class TMCSSDao
    {
        #region Private Variables
        //Timeout - 30 sec
        private const int SQL_TIMEOUT = 30;
        /// <summary>
        /// A single helper is created per DAO instance and reused for every query it runs,
        /// including the nested parent lookups.
        /// </summary>
        private SqlUtility _SqlUtility;
        /// <summary>
        /// This one logger receives the messages from both catch blocks of every method.
        /// </summary>
        private readonly ILog _Log = LogManager.GetLogger(CategoryRouting.LOG_NAME_OSCE_iAC);
        #endregion

        #region Constructor
        public TMCSSDao() {
            _SqlUtility = new SqlUtility();
        }
        #endregion

        #region External Functions

        /// <summary>
        /// Returns GENERAL_UNKNOWN_ERROR when the search yields no rows, because the status is
        /// taken only from the rows.
        /// </summary>
        public IacErrorCode SearchNode(string keyWord,
            TMCSSTreeType type,
            out List<TMCSSDBModel> outputResponseList,
            out int applicationCount)
        {
            IacErrorCode result = IacErrorCode.GENERAL_UNKNOWN_ERROR;
            // The out list is assigned before the try block so it is non-null on every return
            // path, including both exception paths.
            outputResponseList = new List<TMCSSDBModel>();
            // applicationCount ends as the value on the last successful row; it stays 0 when there
            // are none.
            applicationCount = 0;

            try
            {
                // The node type enum is sent as its integer value in string form; a type whose
                // underlying value is 2 is sent as "2".
                Dictionary<string, object> parameters = new Dictionary<string, object>
                {
                    { string.Format("@{0}", "SearchKeyWord"), keyWord },
                    { string.Format("@{0}", "NodeType"), ((int)type).ToString() }
                };

                // The result table must carry a StatusCode column next to the node columns,
                // because the loop reads it from row 0.
                DataTable resultRecord = _SqlUtility.GetDataTable("OSCE_iAC.sp_SearchTreeNode", parameters, SQL_TIMEOUT, true);
                // Both the status read and the conversion run once per row, so a search returning
                // five rows re-reads row 0's status five times.
                foreach (DataRow item in resultRecord.Rows)
                {
                    // The status is always read from the first row, so every row takes one shared
                    // status; when it is not SUCCESS the list stays empty.
                    result = (IacErrorCode)int.Parse(resultRecord.Rows[0]["StatusCode"].ToString());

                    if (result == IacErrorCode.SUCCESS)
                    {
                        // Any non-numeric column makes int.Parse throw, and the whole call then
                        // returns SQL_EXCEPTION with the partial list discarded only by the
                        // caller.
                        applicationCount = int.Parse(item["ApplicationCount"].ToString());
                        // Selector goes through three steps: Base64 to bytes, UTF-8 bytes to text,
                        // then text parsed as a JSON array. A stored value that is valid Base64
                        // but not JSON array text throws, and the general catch handles it.
                        TMCSSDBModel record = new TMCSSDBModel
                        {
                            Selector = JArray.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(item["Selector"].ToString()))),
                            Name = item["Name"].ToString(),
                            NodeType = (TMCSSTreeType)int.Parse(item["NodeType"].ToString()),
                            AirScore = int.Parse(item["AirScore"].ToString()),
                            GlobalUsage = int.Parse(item["GlobalUsage"].ToString()),
                            ApacUsage = int.Parse(item["ApacUsage"].ToString()),
                            EmeaUsage = int.Parse(item["EmeaUsage"].ToString()),
                            JpnUsage = int.Parse(item["JpnUsage"].ToString()),
                            LarUsage = int.Parse(item["LarUsage"].ToString()),
                            NabuUsage = int.Parse(item["NabuUsage"].ToString()),
                            MajorVersion = int.Parse(item["MajorVersion"].ToString()),
                            MinorVersion = int.Parse(item["MinorVersion"].ToString()),
                            Ordering = int.Parse(item["Ordering"].ToString()),
                            SiblingCount = int.Parse(item["SiblingCount"].ToString()),
                            ChildCount = int.Parse(item["ChildCount"].ToString())
                        };

                        // The parent selector is passed on still Base64-encoded, in the same form
                        // the tree procedures store it. Nothing here checks for an empty value, so
                        // a node without a parent still triggers a parent query.
                        string parentSelector = item["ParentSelector"].ToString();
                        Dictionary<string, object> parentParams = new Dictionary<string, object>
                        {
                            { string.Format("@{0}", "ParentSelector"), parentSelector }
                        };
                        // Runs one extra query per result row, so a search returning N nodes makes
                        // N+1 database calls.
                        DataTable resultParentRecord = _SqlUtility.GetDataTable("OSCE_iAC.sp_GetParentTreeNode", parentParams, SQL_TIMEOUT, true);
                        // Each record gets its own new parent list here, unlike GetNode, where all
                        // records share one.
                        record.ParentSelectors = new List<TMCSSParentNodeModel>();

                        // Parents are added in the order the procedure returns them, and the
                        // calling code treats that order as the chain order.
                        foreach (DataRow parentItem in resultParentRecord.Rows)
                        {
                            TMCSSParentNodeModel parentRecord = new TMCSSParentNodeModel
                            {
                                name = parentItem["Name"].ToString(),
                                selector = JArray.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(parentItem["Selector"].ToString()))),
                                childCount = int.Parse(parentItem["ChildCount"].ToString())
                            };
                            record.ParentSelectors.Add(parentRecord);
                        }

                        // A record is added only after its parent lookup finishes, so a failure
                        // while building row 3 leaves rows 1 and 2 in the list.
                        outputResponseList.Add(record);
                    }
                }
            }
            catch (SqlException ex)
            {
                // Database failures and conversion failures end in the same code; only the log
                // text tells them apart.
                result = IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: SQL Exception from {2}:{3}",
                    GetType().Name, MethodBase.GetCurrentMethod().Name, "OSCE_iAC.sp_GetTreeNode", ex.ToString());
            }
            catch (Exception ex)
            {
                result = IacErrorCode.SQL_EXCEPTION;
                // This catch covers the int.Parse, Base64 and JSON failures raised while
                // converting rows, not only database errors.
                _Log.ErrorFormat("iAC => __{0}__: {1}: Exception: {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
            }

            return result;
        }

        /// <summary>
        /// Unlike SearchNode, an empty result maps to RULE_NOT_FOUND_ERROR.
        /// </summary>
        public IacErrorCode GetNode(string selector,
            TMCSSTreeShowOption showOption,
            int upperLevel,
            int lowerLevel,
            out List<TMCSSDBModel> outputResponseList)
        {
            IacErrorCode result = IacErrorCode.GENERAL_UNKNOWN_ERROR;
            outputResponseList = new List<TMCSSDBModel>();

            try
            {
                // The selector is encoded the way stored selectors are, so the procedure can
                // compare it with stored values directly. The levels and show option are sent as
                // decimal strings, so an upperLevel of 1 becomes "1".
                Dictionary<string, object> parameters = new Dictionary<string, object>
                {
                    { string.Format("@{0}", "Selector"), Convert.ToBase64String(Encoding.UTF8.GetBytes(selector)) },
                    { string.Format("@{0}", "ShowOption"), ((int)showOption).ToString() },
                    { string.Format("@{0}", "UpperLevel"), upperLevel.ToString() },
                    { string.Format("@{0}", "LowerLevel"), lowerLevel.ToString() }
                };

                // The row shape matches SearchNode's, except that ApplicationCount is not read
                // here.
                DataTable resultRecord = _SqlUtility.GetDataTable("OSCE_iAC.sp_GetTreeNode", parameters, SQL_TIMEOUT, true);
                // Shared by all rows, so every returned node gets the same parent list object.
                List<TMCSSParentNodeModel> parentNodeRecord = new List<TMCSSParentNodeModel>();

                foreach (DataRow item in resultRecord.Rows)
                {
                    result = (IacErrorCode)int.Parse(resultRecord.Rows[0]["StatusCode"].ToString());
                    if (result == IacErrorCode.SUCCESS)
                    {
                        TMCSSDBModel record = new TMCSSDBModel
                        {
                            Selector = JArray.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(item["Selector"].ToString()))),
                            Name = item["Name"].ToString(),
                            NodeType = (TMCSSTreeType)int.Parse(item["NodeType"].ToString()),
                            AirScore = int.Parse(item["AirScore"].ToString()),
                            GlobalUsage = int.Parse(item["GlobalUsage"].ToString()),
                            ApacUsage = int.Parse(item["ApacUsage"].ToString()),
                            EmeaUsage = int.Parse(item["EmeaUsage"].ToString()),
                            JpnUsage = int.Parse(item["JpnUsage"].ToString()),
                            LarUsage = int.Parse(item["LarUsage"].ToString()),
                            NabuUsage = int.Parse(item["NabuUsage"].ToString()),
                            MajorVersion = int.Parse(item["MajorVersion"].ToString()),
                            MinorVersion = int.Parse(item["MinorVersion"].ToString()),
                            Ordering = int.Parse(item["Ordering"].ToString()),
                            SiblingCount = int.Parse(item["SiblingCount"].ToString()),
                            ChildCount = int.Parse(item["ChildCount"].ToString())
                        };

                        // This is read for every row, although only the first non-empty value
                        // leads to a query.
                        var parentSelector = item["ParentSelector"].ToString();
                        // Parents are loaded only once, from the first row with a non-empty parent
                        // selector, on the premise that all returned nodes share one parent chain.
                        if (parentNodeRecord.Count == 0 && !string.IsNullOrEmpty(parentSelector))
                        {
                            Dictionary<string, object> parentParams = new Dictionary<string, object>
                            {
                                { string.Format("@{0}", "ParentSelector"), parentSelector }
                            };
                            // The parent procedure receives the still-encoded selector, as in
                            // SearchNode.
                            DataTable resultParentRecord = _SqlUtility.GetDataTable("OSCE_iAC.sp_GetParentTreeNode", parentParams, SQL_TIMEOUT, true);
                            foreach (DataRow parentItem in resultParentRecord.Rows)
                            {
                                TMCSSParentNodeModel parentRecord = new TMCSSParentNodeModel
                                {
                                    name = parentItem["Name"].ToString(),
                                    selector = JArray.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(parentItem["Selector"].ToString()))),
                                    childCount = int.Parse(parentItem["ChildCount"].ToString())
                                };
                                parentNodeRecord.Add(parentRecord);
                            }
                        }

                        // A record converted before the parent lookup also points at this list. If
                        // row 1 has an empty parent selector and row 2 loads three parents, row 1
                        // ends with those same three parents.
                        record.ParentSelectors = parentNodeRecord;
                        outputResponseList.Add(record);
                    }
                }

                // No rows, or a non-SUCCESS status that added nothing, both become
                // RULE_NOT_FOUND_ERROR, which hides the procedure's own status code.
                result = outputResponseList.Count == 0? IacErrorCode.RULE_NOT_FOUND_ERROR: result;
            }
            catch (SqlException ex)
            {
                // Exceptions skip the RULE_NOT_FOUND_ERROR mapping. An empty list that comes with
                // SQL_EXCEPTION therefore means the call failed, not that the node is absent.
                result = IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: SQL Exception from {2}:{3}",
                    GetType().Name, MethodBase.GetCurrentMethod().Name, "OSCE_iAC.sp_GetTreeNode", ex.ToString());
            }
            catch (Exception ex)
            {
                result = IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: Exception: {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
            }

            // The result is SUCCESS only when at least one row was converted and nothing threw
            // along the way.
            return result;
        }

        /// <summary>
        /// An empty selector is sent as an empty Base64 string; the default-rule handler passes
        /// empty to get the whole grayware list.
        /// </summary>
        public IacErrorCode GetGraySWNode(string selector,
            out List<GraySWDBModel> outputResponseList)
        {
            IacErrorCode result = IacErrorCode.GENERAL_UNKNOWN_ERROR;
            // The list is assigned before any query, so the default-rule handler can read its
            // count even when the status is a failure.
            outputResponseList = new List<GraySWDBModel>();

            try
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>
                {
                    { string.Format("@{0}", "Selector"), Convert.ToBase64String(Encoding.UTF8.GetBytes(selector)) }
                };

                // The grayware procedure's rows are read for Vendor but not for versions, ordering
                // or counts, so GraySWDBModel is filled with fewer fields than the tree models.
                DataTable resultRecord = _SqlUtility.GetDataTable("OSCE_iAC.sp_GetGraySWTreeNode", parameters, SQL_TIMEOUT, true);

                foreach (DataRow item in resultRecord.Rows)
                {
                    // The status is taken from the first row for every row, as in the other
                    // queries.
                    result = (IacErrorCode)int.Parse(resultRecord.Rows[0]["StatusCode"].ToString());
                    if (result == IacErrorCode.SUCCESS)
                    {
                        // Fields are converted the same way as in the tree queries, so a
                        // non-numeric usage or score column makes the whole call fail.
                        GraySWDBModel record = new GraySWDBModel
                        {
                            Selector = JArray.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(item["Selector"].ToString()))),
                            Name = item["Name"].ToString(),
                            NodeType = (TMCSSTreeType)int.Parse(item["NodeType"].ToString()),
                            AirScore = int.Parse(item["AirScore"].ToString()),
                            GlobalUsage = int.Parse(item["GlobalUsage"].ToString()),
                            ApacUsage = int.Parse(item["ApacUsage"].ToString()),
                            EmeaUsage = int.Parse(item["EmeaUsage"].ToString()),
                            JpnUsage = int.Parse(item["JpnUsage"].ToString()),
                            LarUsage = int.Parse(item["LarUsage"].ToString()),
                            NabuUsage = int.Parse(item["NabuUsage"].ToString()),
                            Vendor = item["Vendor"].ToString()
                        };

                        // Only the direct parent is included, as a single-entry array; an empty
                        // ParentSelector column gives an empty array, not a parsing error.
                        record.ParentSelectors = !string.Empty.Equals(item["ParentSelector"].ToString()) ? new JArray() {new JObject(){
                                { "selector", JArray.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(item["ParentSelector"].ToString()))) },
                        } } : new JArray();

                        // No second query runs here; this method makes exactly one database call.
                        outputResponseList.Add(record);
                    }
                }

                // No grayware rows give RULE_NOT_FOUND_ERROR, which the default-rule handler
                // treats as nothing to do.
                result = outputResponseList.Count == 0 ? IacErrorCode.RULE_NOT_FOUND_ERROR : result;
            }
            catch (SqlException ex)
            {
                // The same mapping as the other methods applies: a database failure and a
                // conversion failure return identical codes.
                result = IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: SQL Exception from {2}:{3}",
                    GetType().Name, MethodBase.GetCurrentMethod().Name, "OSCE_iAC.sp_GetTreeNode", ex.ToString());
            }
            catch (Exception ex)
            {
                // Any failure, including Base64 or JSON parse errors, is reported as
                // SQL_EXCEPTION.
                result = IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: Exception: {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, ex.ToString());
            }

            // Callers should check the code before the list, because a failure in the middle of
            // the loop leaves the records converted before it in the list.
            return result;
        }

        #endregion
    }
}
