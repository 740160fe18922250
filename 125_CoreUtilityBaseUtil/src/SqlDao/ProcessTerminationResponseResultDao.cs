using System.Data;
using Core.Common.CommonDefinition.Error;
using log4net;

namespace Core.Utility.BaseUtil.SqlDao
{
    /// <summary>
    /// SQL DAO for iES process termination response results. 
    /// </summary>
    public class ProcessTerminationResponseResultDao: MSSqlDao
    {
        private readonly ILog m_log = Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");

        #region define table name
        /// <summary>
        /// The table name is fixed here; the DataTable's columns must match this table's schema for
        /// the bulk insert.
        /// </summary>
        private const string TABLE_PROCESS_TERMINATION_RESULT = @"OSCE_iES.tb_ProcessTerminationResponseResult";

        #endregion define table name

        #region define column name
        public const string COL_ID = "ID";
        public const string COL_PROCESS_TERMINATION_SUMMARY_GUID = "ProcessTerminationSummaryGuid";
        public const string COL_AGENT_GUID = "AgentGuid";
        public const string COL_PROCESS_TERMINATION_RESULT = "ProcessTerminationResult";
        #endregion define column name

        /// <summary>
        /// Bulk insert process termination response result to database.
        /// </summary>
        /// <param name="processTerminationResponseResultDt">The table of Process Termination Response Result.</param>
        /// <returns>CMEF error code.</returns>
        public CMEFErrorCode BulkInsertProcessTerminationResponseResult(DataTable processTerminationResponseResultDt)
        {
            m_log.Debug(">>");
            // The caller owns the DataTable; it is not disposed here, and the result code passes
            // through unchanged.
            return _BulkInsertProcessTerminationResponseResult(processTerminationResponseResultDt);
        }

        /// <summary>
        /// Bulk insert Process Termination Response Result into the process termination response result table.
        /// </summary>
        /// <param name="processTerminationResponseResultDt">The table of Process Termination Response Result.</param>
        /// <returns>CMEF error code.</returns>
        private CMEFErrorCode _BulkInsertProcessTerminationResponseResult(DataTable processTerminationResponseResultDt)
        {
            return base.BulkInsert(TABLE_PROCESS_TERMINATION_RESULT, processTerminationResponseResultDt);
        }
    }
}
