namespace Core.Utility.CommandUtil.Util.Interface
{
    using Core.Common.CommonDefinition.Auditing;
    using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;

    /// <summary>
    /// This class is used to add an admin's activity into log.
    /// </summary>
    public interface IAuditingUtil
    {
        /// <summary>
        /// to add an admin's activity into log.
        /// </summary>
        /// <param name="eventName">event's name</param>
        /// <param name="operationResult">user's operation result, success or failed</param>
        /// <param name="args">event's args and its value</param>
        /// <param name="user">single sign on user</param>
        void WriteAuditLog(string eventName, UserOperationResult operationResult, string[] args, TMCM_UserInfo user);
    }
}
