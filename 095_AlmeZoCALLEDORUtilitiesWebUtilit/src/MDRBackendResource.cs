/*
 * Turns requests for MDR pending and history tasks and commands, additional inquiries and settings
 * into calls on one MDRBackendDatabaseUtility, which the constructor creates. The update method
 * and the five list queries return JSON. Each builds an empty response root, lets the database
 * utility fill it and report a GeneralError, then sets the root's Meta from
 * ReturnCodeUtility.CreateMeta of that code before serializing. The settings methods instead
 * return model objects or the raw GeneralError. Entry and exit are logged at debug level, and most
 * list queries also log the full JSON result.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;

using log4net;
using Newtonsoft.Json;

using AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Shared;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.Confirguration.Membership;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIMDRBackendUtility.DataModels;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPIMDRBackendUtility
{
    /// <summary>
    /// The resource layer.
    /// </summary>
    public class MDRBackendResource
    {
        /// <summary>
        ///     The logger.
        /// </summary>
        private readonly ILog m_log = LogManager.GetLogger(typeof(MDRBackendResource));

        /// <summary>
        ///     MDR backend database utility.
        /// </summary>
        private readonly MDRBackendDatabaseUtility m_MDRBackendDBUtil;

        /// <summary>
        ///     Constructor.
        /// </summary>
        public MDRBackendResource(CALLEDOR_MembershipUser objUser)
        {
            // This is the only place the database utility is created; every method of this
            // instance shares it, and the readonly field cannot be replaced.
            m_MDRBackendDBUtil = new MDRBackendDatabaseUtility();
        }

        /// <summary>
        ///     Update pending tasks.
        /// </summary>
        /// <param name="updateParamList">The action to take and selected item list.</param>
        /// <param name="isUpdateAll">True if update all, false otherwise.</param>
        /// <param name="objUser">the User object</param>
        /// <returns>The result string.</returns>
        public string UpdatePendingTaskAndCommandList(MDR_PendingTaskAndCommandListParam updateParamList, bool isUpdateAll, CALLEDOR_MembershipUser objUser)
        {
            m_log.DebugFormat("__WebAPIMDRBackendUtility__: >>>> Enter {0}.{1}", GetType().Name, MethodBase.GetCurrentMethod().Name);

            string strResult = string.Empty;
            var respMetaRoot = new GeneralMetaRoot();

            // The action is upper-cased before the compare, so "approve", "Approve" and "APPROVE"
            // all pass. Any other value, including an empty string, yields a
            // WrongPendingTaskAction meta and never reaches the database.
            if (updateParamList.param.action.ToUpper() != "APPROVE" && updateParamList.param.action.ToUpper() != "REJECT")
            {
                m_log.DebugFormat("__WebAPIMDRBackendUtility__: {0}, Wrong Action data , isUpdateAll : True, updateAction : {1}, updateCommand : {2}",
                                                   MethodBase.GetCurrentMethod().Name, updateParamList.param.action, updateParamList.param.data.ToString());
                GeneralError nCode = GeneralError.WrongPendingTaskAction;
                respMetaRoot.meta = ReturnCodeUtility.CreateMeta(nCode);
            }
            else
            {
                // The update-all path passes only the action and the user. The selected task and
                // command ID lists in Data are not sent, so they have no effect here.
                if (isUpdateAll)
                {
                    m_log.DebugFormat("__WebAPIMDRBackendUtility__: {0}, isUpdateAll : True, updateAction : {1}, updateCommand : {2}",
                                                   MethodBase.GetCurrentMethod().Name, updateParamList.param.action, updateParamList.param.data.ToString());
                    GeneralError nCode = m_MDRBackendDBUtil.UpdateAllTasksAndCommandList(updateParamList.param.action, objUser);
                    respMetaRoot.meta = ReturnCodeUtility.CreateMeta(nCode);
                }
                else
                {
                    m_log.DebugFormat("__WebAPIMDRBackendUtility__: {0}, isUpdateAll : False, updateAction : {1}, updateCommand : {2}",
                                                   MethodBase.GetCurrentMethod().Name, updateParamList.param.action, updateParamList.param.data.ToString());
                    // The selective path hands over the whole param, including both ID lists,
                    // together with the user's name and the user object.
                    GeneralError nCode = m_MDRBackendDBUtil.UpdateTasksAndCommandList(updateParamList.param, objUser.UserName, objUser);
                    respMetaRoot.meta = ReturnCodeUtility.CreateMeta(nCode);
                }
            }

            // The output holds only the status, e.g. on success
            // {"Meta":{"Result":"1","ErrorCode":...,"ErrorMsg":"Success"}}.
            strResult = JsonConvert.SerializeObject(respMetaRoot);
            m_log.DebugFormat("__WebAPIMDRBackendUtility__: >>>> Leave {0}.{1}", GetType().Name, MethodBase.GetCurrentMethod().Name);

            return strResult;
        }

        /// <summary>
        ///     Query for the pending tasks.
        /// </summary>
        /// <param name="page">The start index.</param>
        /// <param name="pageSize">The page size.</param>
        /// <returns>The result string.</returns>
        public string QueryPendingTaskInfoList(int page, int pageSize)
        {
            m_log.DebugFormat("__WebAPIMDRBackendUtility__: >>>> Enter {0}.{1}", GetType().Name, MethodBase.GetCurrentMethod().Name);

            string strResult = string.Empty;
            var respTaskListRoot = new MDR_PendingTaskInfoListRoot();

            // The root is passed by ref, so the database utility may fill it in place or replace
            // it. Meta is assigned only after the call, so any meta the utility set is overwritten
            // by the one derived from nCode.
            GeneralError nCode = m_MDRBackendDBUtil.QueryPendingTaskInfoList(ref respTaskListRoot, page, pageSize);
            respTaskListRoot.meta = ReturnCodeUtility.CreateMeta(nCode);

            strResult = JsonConvert.SerializeObject(respTaskListRoot);
            // The whole serialized page goes into the debug log, so the log entry grows with
            // pageSize.
            m_log.DebugFormat("__WebAPIMDRBackendUtility__: <<<< Leave {0}.{1}, Result = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, strResult);

            return strResult;
        }

        /// <summary>
        ///     Query for the pending commands.
        /// </summary>
        /// <param name="taskId">The task ID.</param>
        /// <param name="userGUID">User GUID.</param>
        /// <returns>The result string.</returns>
        public string QueryPendingCommandInfoList(string taskId, string userGUID)
        {
            m_log.DebugFormat("__WebAPIMDRBackendUtility__: >>>> Enter {0}.{1}", GetType().Name, MethodBase.GetCurrentMethod().Name);

            string strResult = string.Empty;
            var respCommandListRoot = new MDR_PendingCommandInfoListRoot();

            // Filtered by a single task ID and the user GUID rather than paged. The meta is again
            // set only after the fill.
            GeneralError nCode = m_MDRBackendDBUtil.QueryPendingCommandInfoList(ref respCommandListRoot, taskId, userGUID);
            respCommandListRoot.meta = ReturnCodeUtility.CreateMeta(nCode);

            strResult = JsonConvert.SerializeObject(respCommandListRoot);
            // Unlike the task list queries, this exit log omits the result.
            m_log.DebugFormat("__WebAPIMDRBackendUtility__: >>>> Leave {0}.{1}", GetType().Name, MethodBase.GetCurrentMethod().Name);

            return strResult;
        }

        /// <summary>
        ///     Query the history tasks.
        /// </summary>
        /// <param name="page">The start index.</param>
        /// <param name="pageSize">The page size.</param>
        /// <returns>The result string.</returns>
        public string QueryHistoryTaskInfoList(int page, int pageSize)
        {
            m_log.DebugFormat("__WebAPIMDRBackendUtility__: >>>> Enter {0}.{1}", GetType().Name, MethodBase.GetCurrentMethod().Name);

            string strResult = string.Empty;
            var respHistoryRoot = new MDR_HistoryTaskInfoListRoot();

            // Same paging arguments as the pending query, but the rows come back as history
            // records with status and last-updated times.
            GeneralError nCode = m_MDRBackendDBUtil.QueryHistoryTaskInfoList(ref respHistoryRoot, page, pageSize);
            respHistoryRoot.meta = ReturnCodeUtility.CreateMeta(nCode);

            strResult = JsonConvert.SerializeObject(respHistoryRoot);
            m_log.DebugFormat("__WebAPIMDRBackendUtility__: <<<< Leave {0}.{1}, Result = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, strResult);

            return strResult;
        }

        /// <summary>
        ///     Query the history commands.
        /// </summary>
        /// <param name="taskId">The task ID.</param>
        /// <param name="userGUID">User GUID.</param>
        /// <returns>The result string.</returns>
        public string QueryHistoryCommandInfoList(string taskId, string userGUID)
        {
            m_log.DebugFormat("__WebAPIMDRBackendUtility__: >>>> Enter {0}.{1}", GetType().Name, MethodBase.GetCurrentMethod().Name);

            string strResult = string.Empty;
            var respCommandListRoot = new MDR_HistoryCommandInfoListRoot();

            // Both the history and the pending command queries take the same task ID and user GUID
            // pair, each filling its own root type.
            GeneralError nCode = m_MDRBackendDBUtil.QueryHistoryCommandInfoList(ref respCommandListRoot, taskId, userGUID);
            respCommandListRoot.meta = ReturnCodeUtility.CreateMeta(nCode);

            strResult = JsonConvert.SerializeObject(respCommandListRoot);
            m_log.DebugFormat("__WebAPIMDRBackendUtility__: <<<< Leave {0}.{1}, Result = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, strResult);

            return strResult;
        }

        /// <summary>
        ///     Query the additional inquiries.
        /// </summary>
        /// <param name="page">The start index.</param>
        /// <param name="pageSize">The page size.</param>
        /// <param name="sortingColumn">Which Item to sort.</param>
        /// <param name="sortingDirection">The sorting direction.</param>
        /// <returns>The result string.</returns>
        public string QueryAdditionInquiryList(int page, int pageSize, int sortingColumn, int sortingDirection)
        {
            m_log.DebugFormat("__WebAPIMDRBackendUtility__: >>>> Enter {0}.{1}", GetType().Name, MethodBase.GetCurrentMethod().Name);

            string strResult = string.Empty;
            var respAdditionalInquiryRoot = new MDR_AdditionalInqueryInfoListRoot();

            // The sorting column and direction are passed through as plain integers; this layer
            // does not check their range.
            GeneralError nCode = m_MDRBackendDBUtil.QueryAdditionInquiryList(ref respAdditionalInquiryRoot, page, pageSize, sortingColumn, sortingDirection);
            respAdditionalInquiryRoot.meta = ReturnCodeUtility.CreateMeta(nCode);

            strResult = JsonConvert.SerializeObject(respAdditionalInquiryRoot);
            m_log.DebugFormat("__WebAPIMDRBackendUtility__: <<<< Leave {0}.{1}, Result = {2}", GetType().Name, MethodBase.GetCurrentMethod().Name, strResult);

            return strResult;
        }

        /// <summary>
        ///     Query if the product is registered.
        /// </summary>
        /// <returns>True if registered, false otherwise.</returns>
        public bool IsRegistered()
        {
            // Registration depends only on ServerAddress. A null or empty address means not
            // registered, and any other value, even whitespace, means registered.
            MDR_Settings storedMDRSetting = m_MDRBackendDBUtil.RetriveMDRSetting();
            bool isRegister = true;

            if (string.IsNullOrEmpty(storedMDRSetting.ServerAddress))
                isRegister = false;

            return isRegister;
        }

        /// <summary>
        ///     Save the settings.
        /// </summary>
        /// <returns>The result code.</returns>
        public GeneralError SaveSetting(MDR_Settings setting)
        {
            // The database result code is returned as is, without being wrapped in a meta or
            // serialized to JSON.
            GeneralError dbResult = m_MDRBackendDBUtil.SaveSetting(setting);
            return dbResult;
        }

        public MDR_Settings GetEnabled()
        {
            // Only Enabled is copied into a fresh MDR_Settings. Every other member stays at its
            // default (null strings, false flags, null Recipients), so callers should read only
            // Enabled from the result.
            var result = new MDR_Settings();
            var dbResult = m_MDRBackendDBUtil.GetEnabled();
            result.Enabled = dbResult.Enabled;

            return result;
        }

        /// <summary>
        ///     Get settings.
        /// </summary>
        /// <returns>The stored settings.</returns>
        public MDR_Settings GetSetting()
        {
            // Starting from an empty settings object means that, if the database read throws, the
            // method returns this default instead of passing the exception on. Callers then see
            // null strings and false flags with no sign of failure.
            MDR_Settings setting = new MDR_Settings();
            MDRSetting_Resp resp = new MDRSetting_Resp();
            try
            {
                setting = m_MDRBackendDBUtil.GetSetting();
            }
            catch (Exception ex)
            {
                // The exception is recorded only at debug level, so it is lost when debug logging
                // is off.
                m_log.DebugFormat("__WebAPIMDRBackendUtility__: {0} exception_ {1}", MethodBase.GetCurrentMethod().Name, ex.ToString());
            }

            return setting;
        }
    }
}
