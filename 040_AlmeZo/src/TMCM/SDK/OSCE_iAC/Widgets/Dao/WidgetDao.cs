/*
 * Runs the two widget stored procedures, for blocked applications and violated rules, with the
 * current user's GUID and a time window, then groups the returned rows by MM-dd day. Both methods
 * first create one empty list per calendar day from start to end so that days without hits still
 * appear, then place each row under its day and serialize the day-to-list dictionary as a JObject.
 * Any exception in the try block, whether from the query, row parsing or grouping, is logged and
 * reported as SQL_EXCEPTION with an empty JObject, so the out result is never null.
 */
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using AlmeZo.TMCM.SDK.OSCE_iAC.Error;
using AlmeZo.TMCM.SDK.OSCE_iAC.Widgets.Constants;

namespace AlmeZo.TMCM.SDK.OSCE_iAC.Widgets.Dao
{
    public class WidgetDao
    {
        #region private variable
        /// <summary>
        /// Query timeout passed to each GetDataTable call; its unit is whatever SqlUtility applies.
        /// </summary>
        const int SQL_TIMEOUT = 30;
        private readonly ILog _Log = LogManager.GetLogger(CategoryRouting.LOG_NAME_OSCE_iAC);
        private SqlUtility _SqlUtility;
        #endregion

        public WidgetDao()
        {
            _SqlUtility = new SqlUtility();
        }

        /// <summary>
        /// Follows the same pipeline as GetViolatedRuleData, plus a NameType argument forwarded to
        /// the procedure untouched; rows supply FileHash as id and FileName as name.
        /// </summary>
        public IacErrorCode GetBlockedApplicationData(DateTime start, DateTime end, int top, string RFKEY, int nameType, out JObject result)
        {
            IacErrorCode returnCode = IacErrorCode.GENERAL_UNKNOWN_ERROR;
            try
            {
                // Results are scoped to the current user through the request thread's user info GUID.
                Dictionary<string, object> argsDictionary = new Dictionary<string, object>() {
                    { string.Format("@{0}", WidgetTableColumnsCollections.RFKEY), RFKEY},
                    { string.Format("@{0}", WidgetTableColumnsCollections.USER_GUID), CategoryRouting._UserInfo.userGuid},
                    { string.Format("@{0}", WidgetTableColumnsCollections.START_TIME), start},
                    { string.Format("@{0}", WidgetTableColumnsCollections.END_TIME), end},
                    { string.Format("@{0}", WidgetTableColumnsCollections.TOP), top},
                    { string.Format("@{0}", WidgetTableColumnsCollections.NAME_TYPE), nameType}
                };
                // Rows must carry LogGenLocalDate, FileName, FileHash and a Count column holding a
                // boxed int; any other Count type makes the cast below throw InvalidCastException,
                // which ends as SQL_EXCEPTION.
                var queryResult = _SqlUtility.GetDataTable(WidgetTableColumnsCollections.SQL_SP_GET_BLOCKED_APPLICATIONS, argsDictionary, SQL_TIMEOUT, true);
                List<WidgetDBModel> outputFormat = new List<WidgetDBModel>();

                foreach (DataRow queryResultRow in queryResult.Rows)
                {
                    // Dates are reduced to month and day, so rows from the same day in different
                    // years share a key; DateTime.Parse reads the column text with the current
                    // culture.
                    outputFormat.Add(new WidgetDBModel()
                    {
                        date = DateTime.Parse(queryResultRow["LogGenLocalDate"].ToString()).ToString("MM-dd"),
                        name = queryResultRow["FileName"].ToString(),
                        id = queryResultRow["FileHash"].ToString(),
                        hits = (int)queryResultRow["Count"]
                    });
                }

                Dictionary<string, List<WidgetOutputModel>> dateToDataListHashtable = new Dictionary<string, List<WidgetOutputModel>>();

                // Keys cover each day from start while the stepped time stays at or before end,
                // keeping start's time of day: start Jan 1 00:00 and end Jan 3 12:00 give 01-01,
                // 01-02 and 01-03, but start Jan 1 12:00 and end Jan 3 06:00 give only 01-01 and
                // 01-02. A window longer than a year repeats an MM-dd key, so Dictionary.Add
                // throws and the call ends in SQL_EXCEPTION.
                for (DateTime loopdate = start; loopdate.CompareTo(end) <= 0; loopdate = loopdate.AddDays(1))
                {
                    dateToDataListHashtable.Add(loopdate.ToString("MM-dd"), new List<WidgetOutputModel>());
                }

                foreach (WidgetDBModel insertItem in outputFormat)
                {
                    string keyString = string.Empty;
                    keyString = insertItem.date;
                    // The indexer throws KeyNotFoundException for a row whose day has no
                    // pre-created key, so a single such row turns the whole call into
                    // SQL_EXCEPTION rather than being dropped.
                    dateToDataListHashtable[keyString].Add(new WidgetOutputModel()
                    {
                        name = insertItem.name,
                        id = insertItem.id,
                        hits = insertItem.hits
                    });
                }
                // Each dictionary key becomes a property name holding that day's array of id, name
                // and hits.
                result = JObject.FromObject(dateToDataListHashtable);
                returnCode = IacErrorCode.SUCCESS;
            }
            catch (Exception ex)
            {
                // The out parameter must be assigned on this path as well; an empty object stands
                // for no data.
                result = new JObject();
                returnCode = IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: Exception: {2}", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.ToString());
            }
            return returnCode;
        }

        /// <summary>
        /// Follows the same pipeline as GetBlockedApplicationData but without NameType; rows supply
        /// RuleGUID as id and RuleName as name.
        /// </summary>
        public IacErrorCode GetViolatedRuleData(DateTime start, DateTime end, int top, string RFKEY, out JObject result)
        {
            IacErrorCode returnCode = IacErrorCode.GENERAL_UNKNOWN_ERROR;
            try
            {
                Dictionary<string, object> argsDictionary = new Dictionary<string, object>() {
                    { string.Format("@{0}", WidgetTableColumnsCollections.RFKEY), RFKEY},
                    { string.Format("@{0}", WidgetTableColumnsCollections.USER_GUID), CategoryRouting._UserInfo.userGuid},
                    { string.Format("@{0}", WidgetTableColumnsCollections.START_TIME), start},
                    { string.Format("@{0}", WidgetTableColumnsCollections.END_TIME), end},
                    { string.Format("@{0}", WidgetTableColumnsCollections.TOP), top}
                };
                var queryResult = _SqlUtility.GetDataTable(WidgetTableColumnsCollections.SQL_SP_GET_VIOLATED_RULES, argsDictionary, SQL_TIMEOUT, true);
                List<WidgetDBModel> outputFormat = new List<WidgetDBModel>();

                foreach (DataRow queryResultRow in queryResult.Rows)
                {
                    outputFormat.Add(new WidgetDBModel()
                    {
                        date = DateTime.Parse(queryResultRow["LogGenLocalDate"].ToString()).ToString("MM-dd"),
                        name = queryResultRow["RuleName"].ToString(),
                        id = queryResultRow["RuleGUID"].ToString(),
                        hits = (int)queryResultRow["Count"]
                    });
                }

                Dictionary<string, List<WidgetOutputModel>> dateToDataListHashtable = new Dictionary<string, List<WidgetOutputModel>>();

                // The same day-key rules as in GetBlockedApplicationData apply: keys follow
                // start's time of day, and an MM-dd repeated over a long window throws.
                for (DateTime loopdate = start; loopdate.CompareTo(end) <= 0; loopdate = loopdate.AddDays(1))
                {
                    dateToDataListHashtable.Add(loopdate.ToString("MM-dd"), new List<WidgetOutputModel>());
                }

                foreach (WidgetDBModel insertItem in outputFormat)
                {
                    string keyString = string.Empty;
                    keyString = insertItem.date;
                    dateToDataListHashtable[keyString].Add(new WidgetOutputModel()
                    {
                        name = insertItem.name,
                        id = insertItem.id,
                        hits = insertItem.hits
                    });
                }
                result = JObject.FromObject(dateToDataListHashtable);
                returnCode = IacErrorCode.SUCCESS;
            }
            catch (Exception ex)
            {
                result = new JObject();
                returnCode = IacErrorCode.SQL_EXCEPTION;
                _Log.ErrorFormat("iAC => __{0}__: {1}: Exception: {2}", GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.ToString());
            }
            return returnCode;
        }
    }
}
