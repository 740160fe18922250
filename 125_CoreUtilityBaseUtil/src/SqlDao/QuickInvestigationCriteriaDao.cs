/*
 * Wraps five stored procedures that list, count, create, delete and update the last-used time of
 * saved criteria for one account identified by a GUID string. Public methods log their inputs and
 * call a matching private helper that builds a queue of parameter arrays. For reader calls, the
 * public method disposes the returned DataTable once read. Criterion rows go through
 * ParseQuickInvestigationCriteriaMessage, which copies the id, name, content and two integer times
 * into a ParmDictionary under camel-case keys. Delete and last-used updates run as non-queries and
 * return the helper's error code unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;

namespace Core.Utility.BaseUtil.SqlDao
{
    public class QuickInvestigationCriteriaDao : MSSqlDao
    {
        private const string SP_GET_CRITERIA = "OSCE_iES.sp_QuickInvestigationCriteria_GetCriteria";

        private const string SP_GET_CRITERIA_CNT = "OSCE_iES.sp_QuickInvestigationCriteria_GetCriteriaCnt";

        private const string SP_CREATE_CRITERIA = "OSCE_iES.sp_QuickInvestigationCriteria_CreateCriteria";

        private const string SP_DELETE_CRITERIA_BY_ID = "OSCE_iES.sp_QuickInvestigationCriteria_DeleteCriteriaById";

        private const string SP_UPDATE_CRITERIA_LAST_USED_TIME_BY_ID =
            "OSCE_iES.sp_QuickInvestigationCriteria_UpdateLastUsedTimeById";
        
        /// <summary>
        /// Column names of criterion rows returned by the get and create procedures; the parsed
        /// ParmDictionary uses different keys (criteriaId, criteriaName, criteriaContent,
        /// createTime, lastUsedTime).
        /// </summary>
        private const string COL_CRITERIA_ID = "CriteriaId";
        private const string COL_NAME = "Name";
        private const string COL_CONTENT = "Content";
        private const string COL_CREATE_TIME = "CreateTime";
        private const string COL_LAST_USED_TIME = "LastUsedTime";

        private readonly log4net.ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        /// <summary>
        /// 取得指定CMAccount所有的快速鎖定條件。
        /// 在資料庫依照最近使用時間排序
        /// </summary>
        /// <param name="cmAccountGuid">指定的CMAccount</param>
        /// <param name="topN">指定取的筆數</param>
        /// <param name="criteriaInfos">快速鎖定條件。格式為 {id : {name,content,createTime,lastUsedTime}}</param>
        /// <returns>CMEF錯誤碼</returns>
        public CMEFErrorCode GetAllCriteria(string cmAccountGuid, int topN,
            out Dictionary<string, ParmDictionary> criteriaInfos)
        {
            m_log.Debug($">> [CMAccountGuid]={cmAccountGuid},[TopN]={topN}");
            // criteriaInfos starts empty so it is non-null on every return path, including query
            // errors and DATA_NOT_FOUND.
            criteriaInfos = new Dictionary<string, ParmDictionary>();

            CMEFErrorCode intError;
            ParmDictionary parmDictionary;

            if (CMEFErrorResult.IsSucceed(intError = this._GetCriteria(cmAccountGuid, topN, out var dt)))
            {
                using (dt)
                {
                    m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");
                    if (dt.Rows.Count > 0)
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            parmDictionary = this.ParseQuickInvestigationCriteriaMessage(row);
                            // Entries are keyed by the id's decimal text, e.g. id 42 becomes "42";
                            // assigning through the indexer lets a later row with the same id
                            // replace an earlier one instead of throwing.
                            criteriaInfos[parmDictionary.GetLong("criteriaId").ToString()] = parmDictionary;
                        }
                    }
                    else
                    {
                        // A successful query with no rows becomes DATA_NOT_FOUND while
                        // criteriaInfos stays empty.
                        intError = CMEFErrorCode.DATA_NOT_FOUND;
                    }
                }
            }

            return intError;
        }

        /// <summary>
        /// 檢查指定的CMAccount快速鎖定條件是否超過上限
        /// </summary>
        /// <param name="cmAccountGuid">指定的CMAccount</param>
        /// <param name="intCriteriaCnt">快速鎖定條件數量</param>
        /// <returns>CMEF錯誤碼</returns>
        public CMEFErrorCode CheckCriteriaCntLimit(string cmAccountGuid, out int intCriteriaCnt)
        {
            m_log.Debug($">> [CMAccountGuid]={cmAccountGuid}");
            intCriteriaCnt = 0;

            CMEFErrorCode intError;

            // Unlike GetAllCriteria, an empty result here keeps the success code and leaves the
            // count at 0.
            if (CMEFErrorResult.IsSucceed(intError = this._GetCriteriaCnt(cmAccountGuid, out var dt)))
            {
                using (dt)
                {
                    m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");
                    if (dt.Rows.Count > 0)
                    {
                       // No limit is compared here: the method only unboxes the first cell of the
                       // first row as an int, so a cell of any other type or DBNull throws
                       // InvalidCastException.
                       intCriteriaCnt = (int)dt.Rows[0][0];
                    }
                }
            }

            return intError;
        }
        
        /// <summary>
        /// 檢查指定的CMAccount快速鎖定條件名稱是否有重複
        /// </summary>
        /// <param name="cmAccountGuid">指定的CMAccount</param>
        /// <param name="name">比較的快速鎖定名稱</param>
        /// <param name="isNameDuplicate">重複與否之回傳值</param>
        /// <returns>CMEF錯誤碼</returns>
        public CMEFErrorCode CheckCriteriaNameDuplication(string cmAccountGuid, string name, out bool isNameDuplicate)
        {
            m_log.Debug($">> [CMAccountGuid]={cmAccountGuid},[Name]={name}");
            isNameDuplicate = false;

            CMEFErrorCode intError;

            // Passing name makes the same count procedure receive @Name, and its first cell is
            // then read as a yes/no answer instead of a count.
            if (CMEFErrorResult.IsSucceed(intError = this._GetCriteriaCnt(cmAccountGuid, out var dt, name)))
            {
                using (dt)
                {
                    m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");
                    if (dt.Rows.Count > 0)
                    {
                        // Convert.ToBoolean turns a numeric cell of 0 into false and any other
                        // number into true; with no rows the out value stays false.
                        isNameDuplicate = Convert.ToBoolean(dt.Rows[0][0]);
                    }
                }
            }

            return intError;
        }

        /// <summary>
        /// 為指定的CMAccount新增快速鎖定條件
        /// </summary>
        /// <param name="cmAccountGuid">指定的CMAccount</param>
        /// <param name="cmAccountName">CMAccount名稱</param>
        /// <param name="name">快速鎖定條件名稱</param>
        /// <param name="content">快速鎖定條件內容</param>
        /// <param name="criteriaInfo">新增的快速鎖定條件。</param>
        /// <returns>CMEF錯誤碼</returns>
        public CMEFErrorCode CreateCriteria(string cmAccountGuid, string cmAccountName, string name, string content,
            out ParmDictionary criteriaInfo)
        {
            m_log.Debug($">> [CMAccountGuid]={cmAccountGuid},[Name]={name}");
            // A fresh empty ParmDictionary is handed back when creation fails or the procedure
            // returns no row.
            criteriaInfo = new ParmDictionary();

            CMEFErrorCode intError;

            if (CMEFErrorResult.IsSucceed(intError =
                this._CreateCriteria(cmAccountGuid, cmAccountName, name, content, out var dt)))
            {
                using (dt)
                {
                    m_log.Debug($"[dt.Rows.Count]={dt.Rows.Count}");
                    if (dt.Rows.Count > 0)
                    {
                        // Only the first returned row is parsed as the created criterion; zero
                        // rows turn a successful call into DATA_NOT_FOUND.
                        criteriaInfo = this.ParseQuickInvestigationCriteriaMessage(dt.Rows[0]);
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
        /// 刪除指定CMAccount之指定的快速鎖定條件
        /// </summary>
        /// <param name="cmAccountGuid">指定的CMAccount</param>
        /// <param name="id">指定的快速鎖定條件ID</param>
        /// <returns>CMEF錯誤碼</returns>
        public CMEFErrorCode DeleteCriteria(string cmAccountGuid, long id)
        {
            m_log.Debug($">> [CMAccountGuid]={cmAccountGuid},[Id]={id}");
            return this._DeleteCriteria(cmAccountGuid, id);
        }

        /// <summary>
        /// 更新指定CMAccount之指定的快速鎖定條件最近使用時間
        /// </summary>
        /// <param name="cmAccountGuid">指定的CMAccount</param>
        /// <param name="id">指定的快速鎖定條件ID</param>
        /// <returns>CMEF錯誤碼</returns>
        public CMEFErrorCode UpdateCriteriaLastUsedTime(string cmAccountGuid, long id)
        {
            m_log.Debug($">> [CMAccountGuid]={cmAccountGuid},[Id]={id}");
            return this._UpdateCriteriaLastUsedTime(cmAccountGuid, id);
        }

        /// <summary>
        /// 取得CMAccount的快速鎖定條件列表
        /// </summary>
        /// <param name="cmAccountGuid">指定的CMAccount</param>
        /// <param name="topN">指定取的筆數</param>
        /// <param name="dt">快速鎖定條件列表</param>
        /// <returns>CMEF錯誤碼</returns>
        private CMEFErrorCode _GetCriteria(string cmAccountGuid, int topN, out DataTable dt)
        {
            var SqlParms = new Queue();

            if (!string.IsNullOrEmpty(cmAccountGuid))
            {
                SqlParms.Enqueue(new Object[] {"@CMAccountGuid", SqlDbType.Char, cmAccountGuid});
            }

            // A topN of 0 or less omits @TopN, while e.g. topN = 10 sends @TopN = 10 as Int; an
            // empty account GUID is likewise omitted here, unlike in the count helper.
            if (topN > 0)
            {
                SqlParms.Enqueue(new Object[] {"@TopN", SqlDbType.Int, topN});
            }

            return this.ExecuteReader(SP_GET_CRITERIA, true, SqlParms, out dt);
        }

        /// <summary>
        /// 檢查CMAccount的快速鎖定條件數量
        /// </summary>
        /// <param name="cmAccountGuid">指定的CMAccount</param>
        /// <param name="dt">快速鎖定條件數量</param>
        /// <param name="name">條件名稱</param>
        /// <returns>CMEF錯誤碼</returns>
        private CMEFErrorCode _GetCriteriaCnt(string cmAccountGuid, out DataTable dt, string name = "")
        {
            var SqlParms = new Queue();
            // @CMAccountGuid is enqueued unconditionally, even for a null or empty string; only
            // @Name is optional, and its default "" keeps it out for CheckCriteriaCntLimit.
            SqlParms.Enqueue(new Object[] {"@CMAccountGuid", SqlDbType.Char, cmAccountGuid});

            if (!string.IsNullOrEmpty(name))
            {
                SqlParms.Enqueue(new Object[] {"@Name", SqlDbType.NVarChar, name});
            }

            return this.ExecuteReader(SP_GET_CRITERIA_CNT, true, SqlParms, out dt);
        }

        /// <summary>
        /// 創建CMAccount的快速鎖定條件
        /// </summary>
        /// <param name="cmAccountGuid">指定的CMAccount</param>
        /// <param name="cmAccountName">指定的CMAccount名稱</param>
        /// <param name="name">條件名稱</param>
        /// <param name="content">條件內容</param>
        /// <param name="dt">創建的快速鎖定條件</param>
        /// <returns>CMEF錯誤碼</returns>
        private CMEFErrorCode _CreateCriteria(string cmAccountGuid, string cmAccountName, string name, string content, out DataTable dt)
        {
            m_log.Debug($">> [CMAccountGuid]={cmAccountGuid},[Name]={name}");
            var SqlParms = new Queue();

            // Empty name or content is omitted rather than sent as an empty string, whereas both
            // account values are enqueued unconditionally, the account name as SqlDbType.Char like
            // the GUID.
            if (!string.IsNullOrEmpty(name))
            {
                SqlParms.Enqueue(new Object[] {"@Name", SqlDbType.NVarChar, name});
            }

            if (!string.IsNullOrEmpty(content))
            {
                SqlParms.Enqueue(new Object[] {"@Content", SqlDbType.NVarChar, content});
            }

            SqlParms.Enqueue(new Object[] {"@CMAccountGuid", SqlDbType.Char, cmAccountGuid});
            SqlParms.Enqueue(new Object[] {"@CMAccountName", SqlDbType.Char, cmAccountName});

            return this.ExecuteReader(SP_CREATE_CRITERIA, true, SqlParms, out dt);
        }

        /// <summary>
        /// 刪除CMAccount的快速鎖定條件
        /// </summary>
        /// <param name="cmAccountGuid">指定的CMAccount</param>
        /// <param name="id">快速鎖定條件的ID</param>
        /// <returns>CMEF錯誤碼</returns>
        private CMEFErrorCode _DeleteCriteria(string cmAccountGuid, long id)
        {
            m_log.Debug($">> [CMAccountGuid]={cmAccountGuid},[Id]={id}");
            var SqlParms = new Queue();

            // Sends the criterion id as BigInt together with the account GUID, with no empty check
            // on either.
            SqlParms.Enqueue(new Object[] {"@CriteriaId", SqlDbType.BigInt, id});
            SqlParms.Enqueue(new Object[] {"@CMAccountGuid", SqlDbType.Char, cmAccountGuid});

            return this.ExecuteNonQuery(SP_DELETE_CRITERIA_BY_ID, true, SqlParms);
        }

        /// <summary>
        /// 更新CMAccount的快速鎖定條件最近使用時間
        /// </summary>
        /// <param name="cmAccountGuid">指定的CMAccount</param>
        /// <param name="id">快速鎖定條件的ID</param>
        /// <returns>CMEF錯誤碼</returns>
        private CMEFErrorCode _UpdateCriteriaLastUsedTime(string cmAccountGuid, long id)
        {
            m_log.Debug($">> [CMAccountGuid]={cmAccountGuid},[Id]={id}");
            var SqlParms = new Queue();

            // Same parameter pair as _DeleteCriteria, run as a non-query so only the error code
            // comes back to UpdateCriteriaLastUsedTime.
            SqlParms.Enqueue(new Object[] {"@CriteriaId", SqlDbType.BigInt, id});
            SqlParms.Enqueue(new Object[] {"@CMAccountGuid", SqlDbType.Char, cmAccountGuid});

            return this.ExecuteNonQuery(SP_UPDATE_CRITERIA_LAST_USED_TIME_BY_ID, true, SqlParms);
        }

        /// <summary>
        /// 將資料庫回傳的快速鎖定條件轉為ParmDictionary
        /// </summary>
        /// <param name="row">資料庫回傳的快速鎖定條件</param>
        /// <returns>快速鎖定條件</returns>
        private ParmDictionary ParseQuickInvestigationCriteriaMessage(DataRow row)
        {
            // Logs every cell of the row joined by commas, including the full criterion content.
            m_log.Debug($">> [row]={string.Join(",", row.ItemArray)}");
            var parmDictionary = new ParmDictionary();
            // Unboxing casts need exact runtime types: CriteriaId must arrive as a 64-bit integer
            // and the two time columns as 32-bit integers; a DBNull or other type in any of the
            // five columns throws InvalidCastException, which nothing in this class catches.
            parmDictionary.SetLong("criteriaId", (long) row[COL_CRITERIA_ID]);
            parmDictionary.SetString("criteriaName", (string) row[COL_NAME]);
            parmDictionary.SetString("criteriaContent", (string) row[COL_CONTENT]);
            
            parmDictionary.SetInt("createTime", (int) row[COL_CREATE_TIME]);
            parmDictionary.SetInt("lastUsedTime", (int) row[COL_LAST_USED_TIME]);

            return parmDictionary;
        }
    }
}
