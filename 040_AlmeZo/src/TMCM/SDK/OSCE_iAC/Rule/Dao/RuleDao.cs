/*
 * Reads and writes application-control rules through stored procedures in the OSCE_iAC schema. It
 * turns result rows into JSON objects for callers and returns an IacErrorCode instead of throwing.
 * Each public method builds a parameter dictionary and hands it to one SqlUtility instance with
 * the same timeout. Any exception inside the try blocks is logged and reported as SQL_EXCEPTION.
 * Create and Update pass the rule body through ConvertWebJSONToDBDataType to get numeric type and
 * method values, and list reads pass each row through ConvertDBSchemaToWebJSON to get the web
 * shape back. Create with a supplied rule GUID sets needConfirmReplacement when the returned
 * RuleStatus is 2, the same status value Get requests when isImportNotConfirm is set.
 */
namespace AlmeZo.TMCM.SDK.OSCE_iAC.Rule.Dao
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Reflection;
    using AlmeZo.TMCM.SDK.OSCE_iAC.Rule.DataModels;
    using log4net;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Keeps no per-call state besides the SqlUtility and the logger, so each method's outputs come
    /// only from its arguments and the rows returned.
    /// </summary>
    public class RuleDao
    {
        /// <summary>
        /// This value is passed to every GetDataTable call in the class, so changing it affects
        /// reads and writes alike.
        /// </summary>
        private const int SQL_TIMEOUT = 30;
        private SqlUtility _SqlUtility;
        private readonly ILog _Log = LogManager.GetLogger(CategoryRouting.LOG_NAME_OSCE_iAC);

        private const string TABLE_Rule_Landing = "OSCE_iAC.tb_Rule_Landing";

        /// <summary>
        /// Each instance creates its own SqlUtility, so two RuleDao objects share nothing through
        /// this field.
        /// </summary>
        public RuleDao()
        {
            _SqlUtility = new SqlUtility();
        }

        #region GET

        /// <summary>
        /// Reads the first row of sp_GetDefaultRuleCount and parses its Complete and Uncomplete
        /// columns. Both outputs start at 0, so an empty result makes Rows[0] throw and the caller
        /// gets zeros with SQL_EXCEPTION. If Complete parses but Uncomplete does not, complete
        /// keeps its parsed value while the result is still SQL_EXCEPTION.
        /// </summary>
        public AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode GetDefaultRuleCount(out int uncomplete, out int complete)
        {
            AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.GENERAL_UNKNOWN_ERROR;
            uncomplete = 0;
            complete = 0;

            try
            {
                DataTable dt = _SqlUtility.GetDataTable("OSCE_iAC.sp_GetDefaultRuleCount", null, SQL_TIMEOUT, /*isWithNoLock=*/ true);
                // Values go through ToString and Int32.Parse, so a DBNull cell becomes an empty
                // string and a FormatException, which the general catch turns into SQL_EXCEPTION.
                complete = Int32.Parse(dt.Rows[0]["Complete"].ToString());
                uncomplete = Int32.Parse(dt.Rows[0]["Uncomplete"].ToString());

                iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SUCCESS;
            }
            catch (SqlException err)
            {
                iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: SQL Exception from {2}:{3}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, "OSCE_iAC.sp_GetRuleList", err.ToString());
            }
            catch (Exception e)
            {
                iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: Exception: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, e.ToString());
            }

            return iacResult;
        }

        /// <summary>
        /// Lists default rules with DefaultRuleStatus 0 in brief form. Because no paging object is
        /// passed, it uses the default sort, first page and page size 10 that GetList fills in.
        /// </summary>
        public AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode GetUncompleteDefaultRuleList(out List<JObject> ruleList, out int ruleTotalCount)
        {
            return GetList(true, null, 0, out ruleList, out ruleTotalCount);
        }

        /// <summary>
        /// Lists rules with DefaultRuleStatus -1, the value the Create overloads that take a rule
        /// GUID store. Sorting and paging come from whatever orderBy, orderDirection, pageNum and
        /// pageSize the caller puts in jObjParams.
        /// </summary>
        public AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode GetNormalRuleList(bool isReturnBrief, JObject jObjParams, out List<JObject> ruleList, out int ruleTotalCount)
        {
            return GetList(isReturnBrief, jObjParams, -1, out ruleList, out ruleTotalCount);
        }

        /// <summary>
        /// Shared by both list methods. It builds the paging parameters, runs sp_GetRuleList,
        /// converts each row with ConvertDBSchemaToWebJSON and optionally strips fields. ruleList
        /// stays null if the query itself fails, so callers should test the returned code before
        /// using it.
        /// </summary>
        private AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode GetList(bool isReturnBrief, JObject jObjParams, int defaultRuleStatus, out List<JObject> ruleList, out int ruleTotalCount)
        {
            AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.GENERAL_UNKNOWN_ERROR;
            ruleList = null;
            ruleTotalCount = 0;

            String orderBy = null;
            String orderDirection = null;
            String pageNum = null;
            String pageSize = null;

            // A missing key yields null through the null-conditional ToString, and the dictionary
            // below replaces it with a default. Present values pass through as text, so a numeric
            // pageNum of 2 is sent as "2".
            if (jObjParams != null)
            {
                orderBy = jObjParams["orderBy"]?.ToString();
                orderDirection = jObjParams["orderDirection"]?.ToString();
                pageNum = jObjParams["pageNum"]?.ToString();
                pageSize = jObjParams["pageSize"]?.ToString();
            }

            // Defaults for absent keys are OrderBy "LastModifiedTime", OrderDirection "0", PageNum
            // "1" and PageSize "10". The paging values are sent as strings, leaving any numeric
            // conversion to the procedure.
            Dictionary<string, object> sqlParams = new Dictionary<string, object>
            {
                { String.Format("@{0}", "DefaultRuleStatus"), defaultRuleStatus },
                { String.Format("@{0}", "OrderBy"), (orderBy == null) ? "LastModifiedTime" : orderBy.ToString() },
                { String.Format("@{0}", "OrderDirection"), (orderDirection == null) ? "0" : orderDirection.ToString() },
                { String.Format("@{0}", "PageNum"), (pageNum == null) ? "1" : pageNum.ToString() },
                { String.Format("@{0}", "PageSize"), (pageSize == null) ? "10" : pageSize.ToString() }
            };

            try
            {
                DataTable dt = _SqlUtility.GetDataTable("OSCE_iAC.sp_GetRuleList", sqlParams, SQL_TIMEOUT, /*isWithNoLock=*/ true);
                ruleList = new List<JObject>();

                foreach (DataRow row in dt.Rows)
                {
                    JObject jObjRule = this.ConvertDBSchemaToWebJSON(row);
                    // Brief mode drops isReportOnly, targetPolicies and lastModifiedTime, leaving
                    // ruleType, ruleGuid and ruleName. ruleType can also be absent when the row's
                    // RuleType matched none of the cases in ConvertDBSchemaToWebJSON.
                    if (isReturnBrief)
                    {
                        jObjRule.Remove("isReportOnly");
                        jObjRule.Remove("targetPolicies");
                        jObjRule.Remove("lastModifiedTime");
                    }
                    ruleList.Add(jObjRule);

                }

                // The total is read from the first row only, so an empty page leaves
                // ruleTotalCount at 0. A null TotalRuleCount makes Field<int> throw, and the
                // method then returns SQL_EXCEPTION with ruleList already filled.
                if (dt.Rows.Count > 0)
                {
                    ruleTotalCount = dt.Rows[0].Field<int>("TotalRuleCount");
                }

                iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SUCCESS;
            }
            catch (SqlException err)
            {
                iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: SQL Exception from {2}:{3}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, "OSCE_iAC.sp_GetRuleList", err.ToString());
            }
            catch (Exception e)
            {
                iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: Exception: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, e.ToString());
            }

            return iacResult;
        }

        /// <summary>
        /// Groups the rows of sp_GetRulePolicy by upper-cased ResourceId, giving each key a JArray
        /// of policy objects in row order. For example, rows with resource ids "ab" and "AB" both
        /// land under "AB" in one array.
        /// </summary>
        public AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode GetTargetPolicies(out Dictionary<string ,JArray> targetPolicies)
        {
            AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.GENERAL_UNKNOWN_ERROR;
            // Created before the try, so if a later row fails to convert, the caller still gets
            // the entries added so far along with SQL_EXCEPTION.
            targetPolicies = new Dictionary<string ,JArray>();

            try
            {
                DataTable dt = _SqlUtility.GetDataTable("OSCE_iAC.sp_GetRulePolicy", null, SQL_TIMEOUT, /*isWithNoLock=*/ true);
                foreach (DataRow row in dt.Rows)
                {
                    // Field<String> returns null for a DBNull cell, and ToString on that null
                    // throws, so a row without ResourceId or PolicyId ends the whole read with
                    // SQL_EXCEPTION. Field<Int16> and Field<Int32> cast the cell directly, so
                    // those columns must come back as exactly those types.
                    string key = row.Field<String>("ResourceId").ToString().ToUpper();
                    JObject element = new JObject
                    {
                        { "PolicyId", row.Field<String>("PolicyId").ToString().ToUpper() },
                        { "DisplayName", row.Field<String>("DisplayName")},
                        { "isInherited", row.Field<Int16>("isInherited")},
                        { "PolicyVerson", row.Field<Int32>("PolicyVersion")}
                    };
                    if (targetPolicies.ContainsKey(key))
                    {
                        targetPolicies[key].Add(element);
                    }
                    else
                    {
                        JArray array = new JArray();
                        array.Add(element);
                        targetPolicies[key] = array;
                    }
                }
                iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SUCCESS;
            }
            catch (SqlException err)
            {
                iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: SQL Exception from {2}:{3}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, "OSCE_iAC.sp_GetRulePolicy", err.ToString());
            }
            catch (Exception e)
            {
                iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: Exception: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, e.ToString());
            }

            return iacResult;
        }

        #endregion

        #region IMPORT/EXPORT

        /// <summary>
        /// Exports the rules whose GUIDs are joined into one comma-separated parameter. It produces
        /// a compact JSON array of objects holding ruleGuid and body, plus a map from RawGuid to
        /// RawData for rows that carry raw data. On failure outputRuleArrayString stays null, while
        /// rawDict may hold entries added before the error.
        /// </summary>
        public AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode Export(string[] ruleGuidList, out string outputRuleArrayString, out Dictionary<string, string> rawDict)
        {
            AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.GENERAL_UNKNOWN_ERROR;
            outputRuleArrayString = null;

            JArray jsonArray = new JArray();
            rawDict = new Dictionary<string, string>();

            // IacErrorCode.NOT_FOUND_EXPORT_ALLOWLIST is defined specially for Export API
            bool isAllowList = true;

            try
            {
                Dictionary<string, object> param = new Dictionary<string, object>();
                // All GUIDs travel as a single string, so the array {"A","B"} is sent as "A,B". A
                // null ruleGuidList throws inside String.Join and ends as SQL_EXCEPTION.
                param.Add(String.Format("@{0}", "RuleGuid"), String.Join(",", ruleGuidList));

                DataTable dt = _SqlUtility.GetDataTable("OSCE_iAC.sp_ExportRule", param, SQL_TIMEOUT, /*isWithNoLock=*/ true);
                if (dt.Rows.Count != 0)
                {
                    foreach (DataRow ruleRow in dt.Rows)
                    {
                        string ruleGuid = ruleRow["RuleGuid"].ToString();
                        string rawGuid = ruleRow["RawGuid"].ToString();
                        // RuleContent must be valid JSON, because a parse failure on any row
                        // aborts the whole export with SQL_EXCEPTION.
                        JObject ruleContent = JObject.Parse(ruleRow["RuleContent"].ToString());
                        string rawData = ruleRow["RawData"].ToString();
                        // This flag is overwritten on every row, so only the last row's
                        // DefaultRuleStatus survives. A value of -1 sets it to false, and any
                        // other value sets it to true.
                        isAllowList = (int)ruleRow["DefaultRuleStatus"] == -1 ? false : true;
                        
                        JObject rule = new JObject
                        {
                            { "ruleGuid", ruleGuid },
                            { "body", ruleContent }
                        };

                        jsonArray.Add(rule);

                        // Rows with empty RawData add nothing to rawDict. Two rows that share a
                        // RawGuid and both carry data make Dictionary.Add throw, which ends in
                        // SQL_EXCEPTION.
                        if (!string.IsNullOrEmpty(rawData))
                        {
                            rawDict.Add(rawGuid, rawData);
                        }

                    }
                }
                outputRuleArrayString = jsonArray.ToString(Newtonsoft.Json.Formatting.None);
                // With no rows, isAllowList keeps its initial true, so an empty export reports
                // NOT_FOUND_EXPORT_ALLOWLIST. Any row makes the result SUCCESS.
                iacResult = jsonArray.Count == 0 ? (isAllowList ? AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.NOT_FOUND_EXPORT_ALLOWLIST :
                    AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SQL_ITEM_NOT_FOUND) : AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SUCCESS;
            }
            catch (SqlException err)
            {
                iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: SQL Exception from {2}:{3}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, "OSCE_iAC.sp_ExportRule", err.ToString());
            }
            catch (Exception e)
            {
                iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: Exception: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, e.ToString());
            }

            return iacResult;
        }

        /// <summary>
        /// Sends the client-side rule content for one rule GUID to sp_ImportRuleConfirmReplacement.
        /// It returns the code mapped from the first row's StatusCode, and with no rows the result
        /// stays GENERAL_UNKNOWN_ERROR.
        /// </summary>
        public AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode ImportConfirmReplacement(string ruleGuid, JObject clientRuleContent)
        {
            AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.GENERAL_UNKNOWN_ERROR;

            try
            {
                Dictionary<string, object> param = new Dictionary<string, object>
                {
                    { String.Format("@{0}", "RuleGuid"), ruleGuid },
                    { String.Format("@{0}", "ClientRuleContent"), JsonConvert.SerializeObject(clientRuleContent, Formatting.None) }
                };

                DataTable dt = _SqlUtility.GetDataTable("OSCE_iAC.sp_ImportRuleConfirmReplacement", param, SQL_TIMEOUT, /*isWithNoLock=*/ true);
                
                // Only the first row is read, because the loop exits after one pass.
                foreach (DataRow row in dt.Rows)
                {
                    iacResult = Error.IacErrorModel.GetIacErrorCode(row["StatusCode"].ToString());
                    break;
                }
            }
            catch (SqlException err)
            {
                iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: SQL Exception from {2}:{3}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, "OSCE_iAC.sp_ImportRuleConfirmReplacement", err.ToString());
            }
            catch (Exception e)
            {
                iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: Exception: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, e.ToString());
            }

            return iacResult;
        }
        #endregion

        #region GUID SET

        /// <summary>
        /// Fetches rules by a comma-joined GUID list, parsing each RuleContent and adding the
        /// upper-cased ruleGuid into it. isImportNotConfirm selects RuleStatus 2, the value Create
        /// reads back as needing confirmation, and otherwise RuleStatus 0 is used.
        /// </summary>
        public AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode Get(string[] ruleGuidList, bool isImportNotConfirm, out JArray outputRuleArray)
        {
            AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.GENERAL_UNKNOWN_ERROR;
            outputRuleArray = new JArray();

            try
            {
                Dictionary<string, object> sqlParams = new Dictionary<string, object>
                {
                    { String.Format("@{0}", "RuleGuid"), String.Join(",", ruleGuidList) },
                    { String.Format("@{0}", "RuleStatus"), isImportNotConfirm ? 2 : 0 }
                };

                DataTable dt = _SqlUtility.GetDataTable("OSCE_iAC.sp_GetRule", sqlParams, SQL_TIMEOUT, /*isWithNoLock=*/ true);
                foreach (DataRow row in dt.Rows)
                {
                    JObject ruleContent = JObject.Parse(row["RuleContent"].ToString());
                    // JObject.Add throws if the stored content already has a ruleGuid property.
                    // That turns the whole call into SQL_EXCEPTION, with outputRuleArray holding
                    // the rules added so far.
                    ruleContent?.Add("ruleGuid", row["RuleGuid"].ToString().ToUpper());

                    outputRuleArray.Add(ruleContent);
                }

                // An empty result is reported as SQL_ITEM_NOT_FOUND, and the array is empty rather
                // than null.
                iacResult = (outputRuleArray != null && outputRuleArray.Count != 0 ? AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SUCCESS : AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SQL_ITEM_NOT_FOUND);
            }
            catch (SqlException err)
            {
                iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: SQL Exception from {2}:{3}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, "OSCE_iAC.sp_GetRule", err.ToString());
            }
            catch (Exception e)
            {
                iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: Exception: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, e.ToString());
            }

            return iacResult;
        }
        #endregion

        #region DELETE

        /// <summary>
        /// Deletes rules by a comma-joined GUID list. Each returned row adds its RuleName and
        /// ReturnValue, and the result code is chosen from how many rows came back and what they
        /// hold.
        /// </summary>
        public AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode Delete(string[] ruleGuidList, out List<string> deletedRuleNames)
        {
            AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.GENERAL_UNKNOWN_ERROR;
            deletedRuleNames = new List<string>();
            List<int> statusList = new List<int>();
            // This is the count of requested GUIDs, compared below with the number of returned
            // rows. A null ruleGuidList throws here, before the try, so that exception reaches the
            // caller.
            int ruleCount = ruleGuidList.Length;
            int defaultRuleCount = 0;

            try
            {
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add(String.Format("@{0}", "RuleGuid"), String.Join(",", ruleGuidList));
                
                DataTable dt = _SqlUtility.GetDataTable("OSCE_iAC.sp_DeleteRule", param, SQL_TIMEOUT, /*isWithNoLock=*/ true);
                foreach (DataRow row in dt.Rows)
                {
                    deletedRuleNames.Add(row.Field<String>("RuleName").ToString());
                    statusList.Add(row.Field<Int32>("ReturnValue"));
                }

                // A ReturnValue of 1 counts the row as a default rule, and all other values are
                // ignored.
                statusList.ForEach(status =>
                {
                    if (status == 1) defaultRuleCount++;
                });

                // Missing rows take precedence over the default-rule warning. For example, 3 GUIDs
                // with 2 rows gives SQL_ITEM_NOT_FOUND, 3 rows where one has ReturnValue 1 gives
                // WARNING_DELETE_DEFAULT_RULE, and 3 rows with other values give SUCCESS.
                // deletedRuleNames keeps the returned names in each of these cases.
                if (ruleCount > deletedRuleNames.Count)
                {
                    iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SQL_ITEM_NOT_FOUND;
                }
                else if (defaultRuleCount > 0)
                {
                    iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.WARNING_DELETE_DEFAULT_RULE;
                }
                else
                {
                    iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SUCCESS;
                }
                _Log.DebugFormat("iAC => __{0}__: {1}: Deleted count = {2}; Deleted rule name = {3}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, deletedRuleNames.Count, string.Join(",", deletedRuleNames.ToArray()));
            }

            catch (SqlException err)
            {
                iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: SQL Exception from {2}:{3}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, "OSCE_iAC.sp_DeleteRule", err.ToString());
            }
            catch (Exception e)
            {
                iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: Exception: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, e.ToString());
            }

            return iacResult;
        }

        #endregion

        #region UPDATE

        /// <summary>
        /// Calls Update without a raw GUID, which Update replaces with the fixed GUID string shown
        /// there.
        /// </summary>
        public AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode UpdateWithoutRawGuid(string ruleGuid, RuleBodyModel body, JObject bodyForClient, int defaultRuleStatus, out int affectRow)
        {
            return Update(ruleGuid, null, body, bodyForClient, defaultRuleStatus, out affectRow);
        }

        public AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode UpdateWithRawGuid(string ruleGuid, string rawGuid, RuleBodyModel body, JObject bodyForClient, int defaultRuleStatus, out int affectRow)
        {
            return Update(ruleGuid, rawGuid, body, bodyForClient, defaultRuleStatus, out affectRow);
        }

        /// <summary>
        /// Serializes the rule body and converts the result of a second ToGeneralJsonObject call to
        /// numeric type and method. It then runs sp_UpdateRule with the upper-cased rule GUID, so a
        /// null ruleGuid throws and returns SQL_EXCEPTION. The first returned row's StatusCode sets
        /// the result, and GENERAL_UNKNOWN_ERROR remains when no row comes back.
        /// </summary>
        private AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode Update(string ruleGuid, string rawGuid, RuleBodyModel body, JObject bodyForClient, int defaultRuleStatus, out int affectRow)
        {
            AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.GENERAL_UNKNOWN_ERROR;
            affectRow = 0;

            try
            {
                // This string is serialized before any conversion runs, so RuleContent keeps
                // ruleType and ruleMethod as the text names from the body.
                string ruleContent = JsonConvert.SerializeObject(body.ToGeneralJsonObject(), Formatting.None);
                // The converted object supplies only RuleType, RuleName and RuleMethod. For
                // example, a body with ruleType "allow" and isReportOnly true is stored with
                // RuleType REPORT_ONLY.
                JObject dbData = this.ConvertWebJSONToDBDataType(body.ToGeneralJsonObject());
                Dictionary<string, object> param = new Dictionary<string, object>
                {
                    { String.Format("@{0}", "RuleGuid"), ruleGuid.ToUpper() },
                    { String.Format("@{0}", "RuleType"), dbData["ruleType"].ToObject<int>() },
                    { String.Format("@{0}", "RuleName"), dbData["ruleName"].ToString() },
                    { String.Format("@{0}", "RuleMethod"), dbData["ruleMethod"].ToObject<int>() },
                    { String.Format("@{0}", "RuleContent"), ruleContent },
                    { String.Format("@{0}", "ClientRuleContent"), JsonConvert.SerializeObject(bodyForClient, Formatting.None) },
                    { String.Format("@{0}", "DefaultRuleStatus"), defaultRuleStatus },
                    { String.Format("@{0}", "RawGuid"), (rawGuid == null) ? "00000000-0000-0000-0000-000000000000" : rawGuid}
                };

                DataTable dt = _SqlUtility.GetDataTable("OSCE_iAC.sp_UpdateRule", param, SQL_TIMEOUT, /*isWithNoLock=*/ true);
                foreach (DataRow row in dt.Rows)
                {
                    iacResult = Error.IacErrorModel.GetIacErrorCode(row["StatusCode"].ToString());
                    break;
                }

            }
            catch (SqlException err)
            {
                iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: SQL Exception from {2}:{3}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, "OSCE_iAC.sp_UpdateRule", err);
            }
            catch (Exception e)
            {
                iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: Exception: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, e);
            }

            return iacResult;

        }

        #endregion

        #region CREATE

        /// <summary>
        /// The new GUID comes back in ruleGuid. The confirmation flag is discarded, because Create
        /// only sets it when a rule GUID is supplied.
        /// </summary>
        public AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode CreateWithoutRawGuid(RuleBodyModel body, JObject bodyForClient, int defaultRuleStatus, out string ruleGuid)
        {
            bool needToPromptConfirmReplacement;
            return Create(null, null, body, bodyForClient, defaultRuleStatus, out ruleGuid, out needToPromptConfirmReplacement);
        }

        public AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode CreateWithRawGuid(string rawGuid, RuleBodyModel body, JObject bodyForClient, int defaultRuleStatus, out string ruleGuid)
        {
            bool needToPromptConfirmReplacement;
            return Create(rawGuid, null, body, bodyForClient, defaultRuleStatus, out ruleGuid, out needToPromptConfirmReplacement);
        }

        /// <summary>
        /// Inserts under a caller-chosen rule GUID with DefaultRuleStatus -1.
        /// needConfirmReplacement reports whether the inserted row came back with RuleStatus 2, and
        /// the returned GUID itself is dropped.
        /// </summary>
        public AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode CreateWithRuleGuidRawGuid(string rawGuid, string ruleGuid, RuleBodyModel body, JObject bodyForClient, out bool needConfirmReplacement)
        {
            string unused;
            return Create(rawGuid, ruleGuid, body, bodyForClient, /*defaultRuleStatus=*/-1, out unused, out needConfirmReplacement);
        }

        public AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode CreateWithRuleGuidWithoutRawGuid(string ruleGuid, RuleBodyModel body, JObject bodyForClient, out bool needConfirmReplacement)
        {
            string unused;
            return Create(null, ruleGuid, body, bodyForClient, /*defaultRuleStatus=*/-1, out unused, out needConfirmReplacement);
        }

        /// <summary>
        /// Runs sp_InsertRule with the converted body and reads only the first returned row, whose
        /// RuleGuid becomes ruleGuid and whose StatusCode becomes the result. A null rawGuid or
        /// inputRuleGuid is replaced by the fixed GUID string before sending, so the procedure
        /// never gets a null for either. On any exception needConfirmReplacement is forced back to
        /// false.
        /// </summary>
        private AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode Create(string rawGuid, string inputRuleGuid, RuleBodyModel body, JObject bodyForClient, int defaultRuleStatus, out string ruleGuid, out bool needConfirmReplacement)
        {
            AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.GENERAL_UNKNOWN_ERROR;
            ruleGuid = null;
            needConfirmReplacement = false;

            try
            {
                string ruleContent = JsonConvert.SerializeObject(body.ToGeneralJsonObject(), Formatting.None);
                JObject dbData = this.ConvertWebJSONToDBDataType(body.ToGeneralJsonObject());
                Dictionary<string, object> param = new Dictionary<string, object>
                {
                    { String.Format("@{0}", "RuleGuid"), (inputRuleGuid == null) ? "00000000-0000-0000-0000-000000000000" : inputRuleGuid },
                    { String.Format("@{0}", "RuleType"), dbData["ruleType"].ToObject<int>() },
                    { String.Format("@{0}", "RuleName"), dbData["ruleName"].ToString() },
                    { String.Format("@{0}", "RuleMethod"), dbData["ruleMethod"].ToObject<int>() },
                    { String.Format("@{0}", "RuleContent"), ruleContent },
                    { String.Format("@{0}", "ClientRuleContent"), JsonConvert.SerializeObject(bodyForClient, Formatting.None) },
                    { String.Format("@{0}", "DefaultRuleStatus"), defaultRuleStatus },
                    { String.Format("@{0}", "RawGuid"), (rawGuid == null) ? "00000000-0000-0000-0000-000000000000" : rawGuid }
                };

                DataTable dt = _SqlUtility.GetDataTable("OSCE_iAC.sp_InsertRule", param, SQL_TIMEOUT, /*isWithNoLock=*/ true);
                foreach (DataRow row in dt.Rows)
                {
                    // A DBNull RuleGuid converts through ToString to an empty string, so callers
                    // can receive "" rather than null.
                    ruleGuid = row["RuleGuid"]?.ToString();
                    iacResult = Error.IacErrorModel.GetIacErrorCode(row["StatusCode"].ToString());

                    // Without a supplied rule GUID, the row's RuleStatus is never read and
                    // needConfirmReplacement stays false.
                    if (inputRuleGuid == null)
                    {
                        break;
                    }

                    // RuleStatus must parse as an integer. A DBNull there gives an empty string,
                    // Int32.Parse throws, and the method returns SQL_EXCEPTION with ruleGuid
                    // already set from this row.
                    needConfirmReplacement = Int32.Parse(row["RuleStatus"].ToString()) == 2 ? true : false;
                    break;
                }
            }
            catch (SqlException err)
            {
                needConfirmReplacement = false;
                iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: SQL Exception from {2}:{3}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, "OSCE_iAC.sp_InsertRule", err.ToString());
            }
            catch (Exception e)
            {
                needConfirmReplacement = false;
                iacResult = AlmeZo.TMCM.SDK.OSCE_iAC.Error.IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: Exception: {2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, e.ToString());
            }

            return iacResult;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Rewrites ruleMethod and ruleType of the given object in place, from their text names to
        /// numeric enum values, and returns that same object. Unknown names become UNKNOWN and are
        /// logged rather than rejected, so the insert or update still proceeds with that value.
        /// </summary>
        private JObject ConvertWebJSONToDBDataType(JObject data)
        {
            // A body without ruleMethod, or without ruleType below, makes ToString on the null
            // token throw. The caller's catch then returns SQL_EXCEPTION.
            string ruleMethodStr = data["ruleMethod"].ToString();
            switch (ruleMethodStr)
            {
                case "cert":
                    data["ruleMethod"] = (int)RuleMethodType.CERT;
                    break;
                case "css":
                    data["ruleMethod"] = (int)RuleMethodType.CSS;
                    break;
                case "gray":
                    data["ruleMethod"] = (int)RuleMethodType.GRAY;
                    break;
                // The text "hash" maps to RuleMethodType.SHA1, while each other name maps to the
                // member spelled the same way.
                case "hash":
                    data["ruleMethod"] = (int)RuleMethodType.SHA1;
                    break;
                case "path":
                    data["ruleMethod"] = (int)RuleMethodType.PATH;
                    break;
                default:
                    data["ruleMethod"] = (int)RuleMethodType.UNKNOWN;
                    _Log.ErrorFormat("iAC => __{0}__: {1}: Unknown rule method={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, ruleMethodStr);
                    break;
            }
            string ruleTypeStr = data["ruleType"].ToString();
            data.Remove("ruleType");
            switch (ruleTypeStr)
            {
                case "allow":
                    data["ruleType"] = (int)RuleType.ALLOW;
                    break;
                case "block":
                    data["ruleType"] = (int)RuleType.BLOCK;
                    break;
                default:
                    data["ruleType"] = (int)RuleType.UNKNOWN;
                    _Log.ErrorFormat("iAC => __{0}__: {1}: Unknown rule type={2}", this.GetType().Name, MethodBase.GetCurrentMethod().Name, ruleTypeStr);
                    break;
            }

            // isReportOnly overrides the mapped type, so "allow" or "block" with isReportOnly true
            // both become REPORT_ONLY. The key must be present, because calling ToObject on a
            // missing token throws.
            if (data["isReportOnly"].ToObject<bool>() == true)
            {
                data["ruleType"] = (int)RuleType.REPORT_ONLY;
            }
            return data;
        }
        /// <summary>
        /// Builds the web shape of one sp_GetRuleList row. REPORT_ONLY is returned as "block" with
        /// isReportOnly true, so a rule saved as "allow" with isReportOnly set is read back as
        /// "block". Any other RuleType value adds neither ruleType nor isReportOnly.
        /// </summary>
        private JObject ConvertDBSchemaToWebJSON(DataRow dbRow)
        {
            JObject jObjRule = new JObject();
            int type = Convert.ToInt32(dbRow["RuleType"].ToString());
            switch (type)
            {
                case (int)RuleType.ALLOW:
                    jObjRule.Add("ruleType", "allow");
                    jObjRule.Add("isReportOnly", false);
                    break;
                case (int)RuleType.BLOCK:
                    jObjRule.Add("ruleType", "block");
                    jObjRule.Add("isReportOnly", false);
                    break;
                case (int)RuleType.REPORT_ONLY:
                    jObjRule.Add("ruleType", "block");
                    jObjRule.Add("isReportOnly", true);
                    break;
            }
            jObjRule.Add("ruleGuid", dbRow["RuleGuid"].ToString().ToUpper());
            jObjRule.Add("ruleName", dbRow["RuleName"].ToString());

            // lastModifiedTime becomes whole seconds since the epoch date in the code, returned as
            // a string. The int cast truncates, so 90.5 seconds past that date yields "90", and a
            // time before it gives a negative value.
            DateTime time = DateTime.Parse(dbRow["LastModifiedTime"].ToString());
            jObjRule.Add("lastModifiedTime", ((int)time.Subtract(new DateTime(1970, 1, 1)).TotalSeconds).ToString());
            // targetPolicies is always an empty array here, and nothing in this method fills it.
            jObjRule.Add("targetPolicies", new JArray());

            return jObjRule;
        }

        #endregion
    }
}
