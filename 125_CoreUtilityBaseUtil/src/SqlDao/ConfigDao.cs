/*
 * Reads configuration rows from one stored procedure and turns them into dictionaries keyed by an
 * upper-cased (category, key) tuple. Each value is a ParmDictionary holding that row's Value
 * string and TimeStamp integer. The three public getters differ only in which filters they hand to
 * _GetDefaultCMEFConfig, which leaves empty filters out of the parameter queue. Each getter then
 * disposes the returned DataTable, parses rows through ParseCEFConfig and turns an empty result
 * into DATA_NOT_FOUND.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;


namespace Core.Utility.BaseUtil.SqlDao
{
    public class ConfigDao : MSSqlDao
    {
        private const string SP_CONFIG_GET_DEFAULT_CONFIG = "OSCE_iES.sp_Config_GetDefaultConfig";

        /// <summary>
        /// Column names read from every result row; COL_VALUE and COL_TIMESTAMP are also the keys
        /// under which ParseCEFConfig stores those fields inside each ParmDictionary.
        /// </summary>
        private const string COL_CATEGORY = "Category";
        private const string COL_KEY = "Key";
        private const string COL_VALUE = "Value";
        private const string COL_TIMESTAMP = "TimeStamp";

        private readonly log4net.ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        
        /// <summary>
        /// 取得資料庫上所有CEF的系統參數
        /// </summary>
        /// <param name="config">系統參數的Dictionary</param>
        public CMEFErrorCode GetAllCEFConfig(out Dictionary<Tuple<string, string>, ParmDictionary> config)
        {
            m_log.Debug($">> [key]={""}");
            // The out dictionary is created before the query, so callers get an empty, non-null
            // dictionary even when the query fails or finds nothing.
            config = new Dictionary<Tuple<string, string>, ParmDictionary>();
            CMEFErrorCode intError;

            // Passing two empty strings leaves the parameter queue empty, so the procedure runs
            // with neither a Category nor a Key parameter.
            if (CMEFErrorResult.IsSucceed(intError = this._GetDefaultCMEFConfig("", "", out var dt)))
            {
                using (dt)
                {
                    m_log.Debug($" [dt.Rows.Count]={dt.Rows.Count}");
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            this.ParseCEFConfig(row, ref config);
                        }
                    }
                    else
                    {
                        // A successful query with zero rows is reported as DATA_NOT_FOUND instead
                        // of success, and config stays empty.
                        intError = CMEFErrorCode.DATA_NOT_FOUND;
                    }
                }
            }

            return intError;
        }

        /// <summary>
        /// 取得資料庫上指定category的CEF系統參數
        /// </summary>
        /// <param name="category">指定的系統參數類別</param>
        /// <param name="config">系統參數的Dictionary</param>
        public CMEFErrorCode GetCEFConfigByCategory(string category, out Dictionary<Tuple<string, string>, ParmDictionary> config)
        {
            m_log.Debug($">> [category]={category}");
            config = new Dictionary<Tuple<string, string>, ParmDictionary>();
            CMEFErrorCode intError;

            // Only the category filter is sent; a null or empty category produces the same
            // parameterless call as GetAllCEFConfig.
            if (CMEFErrorResult.IsSucceed(intError = this._GetDefaultCMEFConfig(category, "", out var dt)))
            {
                using (dt)
                {
                    m_log.Debug($" [dt.Rows.Count]={dt.Rows.Count}");
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            this.ParseCEFConfig(row, ref config);
                        }
                    }
                    else
                    {
                        intError = CMEFErrorCode.DATA_NOT_FOUND;
                    }
                }
            }

            return intError;
        }
        
        /// <summary>
        /// 取得資料庫上指定category和key的CEF系統參數設定
        /// </summary>
        /// <param name="category">指定的系統參數類別</param>
        /// <param name="key">指定的系統參數</param>
        /// <param name="value">回傳該系統參數的Value</param>
        public CMEFErrorCode GetCEFConfigByKey(string category, string key, out string value)
        {
            m_log.Debug($">> [category]={category};[key]={key}");
            CMEFErrorCode intError;
            Dictionary<Tuple<string, string>, ParmDictionary> config = new Dictionary<Tuple<string, string>, ParmDictionary>();
            value = "";

            if (CMEFErrorResult.IsSucceed(intError = this._GetDefaultCMEFConfig(category, key, out var dt)))
            {
                using (dt)
                {
                    if (dt.Rows.Count > 0)
                    {
                        // 因為傳入category和key，所以資料庫本身只會回單一值
                        // 因此不需要用foreach遞迴全部解析
                        this.ParseCEFConfig(dt.Rows[0], ref config);
                        // The lookup key is upper-cased to match how ParseCEFConfig stored it,
                        // e.g. category "Mail" and key "port" find the entry built from a row
                        // holding "MAIL" and "Port"; if the first row's category or key differ
                        // from the requested ones beyond case, the indexer throws
                        // KeyNotFoundException.
                        value = config[new Tuple<string, string>(category?.ToUpper(), key?.ToUpper())].GetString(COL_VALUE);
                    } else
                    {
                        intError = CMEFErrorCode.DATA_NOT_FOUND;
                    }
                }
            }

            return intError;
        }
        
        /// <summary>
        /// 查詢資料庫依照category和key取得CEF系統參數
        /// </summary>
        /// <param name="category">指定的系統參數類別</param>
        /// <param name="key">指定的系統參數</param>
        /// <param name="dt">系統參數的Data Table</param>
        private CMEFErrorCode _GetDefaultCMEFConfig(string category, string key, out DataTable dt)
        {
            // Each queue entry is an object array of parameter name, SqlDbType and value; a null
            // or empty argument is left out entirely rather than sent as an empty string.
            var SqlParms = new Queue();

            if (!string.IsNullOrEmpty(category))
            {
                SqlParms.Enqueue(new Object[] {"@Category", SqlDbType.NVarChar, category});
            }

            if (!string.IsNullOrEmpty(key))
            {
                SqlParms.Enqueue(new Object[] {"@Key", SqlDbType.NVarChar, key});
            }

            return this.ExecuteReader(SP_CONFIG_GET_DEFAULT_CONFIG, true, SqlParms, out dt);
        }

        /// <summary>
        /// 將取得的系統參數放到Dictionary裡
        /// </summary>
        /// <param name="row">資料庫回傳的資訊</param>
        /// <param name="config">系統參數的Dictionary</param>
        private void ParseCEFConfig(DataRow row,ref Dictionary<Tuple<string,string>, ParmDictionary>config)
        {
            var cefConfig = new ParmDictionary();
            // The casts unbox directly, so a DBNull or differently typed Value or TimeStamp column
            // throws InvalidCastException.
            cefConfig.SetString(COL_VALUE, (string)row[COL_VALUE]);
            cefConfig.SetInt(COL_TIMESTAMP, (int)row[COL_TIMESTAMP]);
            // Dictionary.Add throws ArgumentException when two rows share a category and key after
            // upper-casing, e.g. "mail"/"Port" and "MAIL"/"PORT", which aborts the caller's parse
            // loop.
            config.Add(new Tuple<string, string>(((string)row[COL_CATEGORY]).ToUpper(), ((string)row[COL_KEY]).ToUpper()), cefConfig);
        }
    }
}
