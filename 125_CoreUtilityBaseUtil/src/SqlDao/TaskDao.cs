/*
 * Gets a new GUID for a task by asking SQL Server for NEWID() and reading the single value back
 * into the caller's ref parameter. GenerateTaskId turns the query result into a CMEFErrorCode: the
 * query's own failure code passes through, and an empty result becomes CMEF_E_SQL_NO_RESULT. The
 * only state is the logger.
 */
using System;
using System.Data;

using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Error;

using Core.Utility.BaseUtil.SqlDao.Interface;
using log4net;

namespace Core.Utility.BaseUtil.SqlDao
{
    /// <summary>
    /// TaskDao
    /// </summary>
    public class TaskDao : MSSqlDao, ITaskDao
    {
        //------------------------------------------------------------------
        // Member Variable
        //------------------------------------------------------------------
        private readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        //------------------------------------------------------------------
        // Construct / Destruct
        //------------------------------------------------------------------
        public TaskDao() : base() { }

        //------------------------------------------------------------------
        // Public Function
        //------------------------------------------------------------------
        /// <summary>
        /// GenerateTaskId
        /// </summary>
        /// <param name="taskId">OUTPUT</param>
        /// <returns></returns>
        public CMEFErrorCode GenerateTaskId(ref Guid taskId)
        {
            m_log.Debug(">>");
            CMEFErrorCode rt = CMEFErrorCode.CMEF_SUCCESS;

            DataTable dtOutput;
            // On query failure taskId is left as the caller passed it, since it is a ref parameter
            // only written on success.
            if (CMEFErrorResult.IsSucceed(rt = GetNewUniqueIdentifier(out dtOutput)))
            {
                using (dtOutput)
                {
                    if (dtOutput.Rows.Count > 0)
                    {
                        // NEWID() yields uniqueidentifier, which the reader returns as Guid, so
                        // the first cell is cast directly.
                        taskId = (Guid)dtOutput.Rows[0][0];
                    }
                    else
                    {
                        // Unlike GetDBUTCDateTime, there is no local fallback: taskId keeps its
                        // incoming value and only the error code reports the miss.
                        m_log.Warn($"<< [Warn] TaskDao::GenerateTaskId [code]=DBException");
                        rt = CMEFErrorCode.CMEF_E_SQL_NO_RESULT;
                    }
                }
            }

            return rt;
        }

        //------------------------------------------------------------------
        // Private Function
        //------------------------------------------------------------------
        private CMEFErrorCode GetNewUniqueIdentifier(out DataTable dtOutput)
        {
             // Plain SQL text, hence the false flag; string.Format with no arguments returns the
             // text unchanged.
             string strCommand
               = string.Format("SELECT NEWID()");

            return ExecuteReader(strCommand, false, out dtOutput);
        }
    }
}
