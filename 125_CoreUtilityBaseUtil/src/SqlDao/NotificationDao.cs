/*
 * Maintains the page notification table and reads it back as dictionaries.
 * TruncatePageNotification empties the table and BulkInsertPageNotification refills it in one
 * batch from a DataTable, both through base-class helpers. GetPageNotification runs the read
 * procedure, optionally filtered by page id, and maps each row with ParseNotification. The small
 * setters used there replace database nulls with fixed fallbacks.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Collections;

using log4net;

using Core.Utility.BaseUtil.SqlDao;

using Core.Common.CommonDefinition;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Paramter;

namespace Core.Utility.BaseUtil.SqlDao
{
    public class NotificationDao : MSSqlDao
    {
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");
        
        #region //// - SP Name - ////
        #region [sp_PageNotification_GetRows]
        private const string SP_PAGE_NOTIFICATION_GET_ROWS      = "OSCE_iES.sp_PageNotification_GetRows";
        #endregion
        #endregion

        #region //// - Table Name - ////
        #region [Notification]
        private const string TABLE_PAGE_NOTIFICATION            = "[OSCE_iES].[tb_PageNotification]";
        private const string COL_CATEGORY                       = "Category";
        private const string COL_PAGE_ID                        = "PageId";
        private const string COL_SERVER_GUID                    = "ServerGuid";
        private const string COL_MACHINE_NAME                   = "MachineName";
        private const string COL_CONTENT                        = "Content";
        private const string COL_TIMESTAMP                      = "TimeStamp";
        #endregion
        #endregion

        #region //// - Public Method - ////
        public CMEFErrorCode TruncatePageNotification()
        {
            m_log.Debug(">>");
            return TruncateTable(TABLE_PAGE_NOTIFICATION);
        }
        public CMEFErrorCode BulkInsertPageNotification(ref DataTable dt)
        {
            m_log.Debug(">>");
            return BulkInsert(TABLE_PAGE_NOTIFICATION, dt);
        }
        /// <summary>
        /// Succeeds with one dictionary per row, or returns DAO_FIND_NO_ROWS with an empty list. A
        /// failed query throws a BaseApiError instead of returning its code. queryKVP must not be
        /// null, because its pageId key is looked up before the query runs.
        /// </summary>
        public CMEFErrorCode GetPageNotification(out List<ParmDictionary> notificationList, 
                                                 ParmDictionary queryKVP)
        {
            m_log.Debug(">>");
            notificationList = new List<ParmDictionary>();
            CMEFErrorCode result;
            DataTable dataTable;
            if ((result = _GetPageNotification(queryKVP, out dataTable)).IsSucceed())
            {
                using (dataTable)
                {
                    if (dataTable.Rows.Count > 0)
                    {
                        foreach (DataRow row in dataTable.Rows)
                        {
                            notificationList.Add(ParseNotification(row));
                        }
                    }
                    else
                    {
                        result = CMEFErrorCode.DAO_FIND_NO_ROWS;
                    }
                }
            }
            else
            {
                throw new BaseApiError(CMEFErrorCode.GENERAL_ERROR, "Cannot get notification.");
            }
            return result;           
        }
        #endregion

        #region //// - Private Method - ////
        /// <summary>
        /// Without a pageId key, the procedure is called with an empty parameter queue. Each queued
        /// entry is an array of parameter name, SQL type and value. The id is declared as SmallInt,
        /// whose range is -32768 to 32767.
        /// </summary>
        private CMEFErrorCode _GetPageNotification(ParmDictionary queryKVP, out DataTable dt)
        {
            Queue queue = new Queue();
            if (queryKVP.ContainsKey("pageId"))
            {
                queue.Enqueue(new object[] { "@PageId", System.Data.SqlDbType.SmallInt, queryKVP.GetInt("pageId") });
            }
            return ExecuteReader(SP_PAGE_NOTIFICATION_GET_ROWS, true, queue, out dt);
        }

        /// <summary>
        /// Some output keys differ from the column names: MachineName is stored as serverName, and
        /// TimeStamp as timestamp.
        /// </summary>
        private ParmDictionary ParseNotification(DataRow row)
        {
            ParmDictionary notification = new ParmDictionary();
            SetStringValue(ref notification, "category", row[COL_CATEGORY]);
            SetIntValue(ref notification, "pageId", row[COL_PAGE_ID]);
            SetStringValue(ref notification, "serverName", row[COL_MACHINE_NAME]);
            SetStringValue(ref notification, "serverGuid", row[COL_SERVER_GUID]);
            SetStringValue(ref notification, "content", row[COL_CONTENT]);
            SetStringFromDateTime(ref notification, "timestamp", row[COL_TIMESTAMP]);
            return notification;
        }

        /// <summary>
        /// A database null becomes N/A. Any other value is cast directly to string, so the column
        /// must hold text or the cast throws InvalidCastException.
        /// </summary>
        private void SetStringValue(ref ParmDictionary dic, string key, object value)
        {
            string valStr = Convert.IsDBNull(value) ? "N/A" : (string)value;
            dic.SetString(key, valStr);
        }

        /// <summary>
        /// A database null becomes -1. Other values go through Convert.ToInt32, so a SmallInt
        /// column read as a short, for example 7, is stored as the int 7.
        /// </summary>
        private void SetIntValue(ref ParmDictionary dic, string key, object value)
        {
            int valInt = Convert.IsDBNull(value) ? -1 : Convert.ToInt32(value);
            dic.SetInt(key, valInt);
        }

        /// <summary>
        /// A database null is replaced by the current time formatted as yyyy-MM-dd HH:mm:ss. A
        /// stored value is formatted by its own ToString, which for a DateTime follows the current
        /// culture rather than that fixed pattern.
        /// </summary>
        private void SetStringFromDateTime(ref ParmDictionary dic, string key, object value)
        {
            string valDateTime = Convert.IsDBNull(value) ? DateTimeOffset.Now.ToString("yyyy-MM-dd HH:mm:ss") : value.ToString();
            dic.SetString(key, valDateTime);
        }
        #endregion        

    }
}
