namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.WebAPITwoFactorAuthUtility
{
    /// <summary>
    /// The numbers are sent to clients as ErrorCode, so existing values must not be renumbered.
    /// </summary>
    public enum TwoFactorAuthGenericError
    {
        Success = 0,
        /// <summary>
        /// After start-up the first authorization must have succeeded; an action defined by HTTP
        /// method plus URL that fails is unsupported.
        /// </summary>
        UnSupportAction = 1, // 啟動後, 服務須保持第1次授權成功, 其後"HTTP Method + URL"定義的動作不能支援失敗
        UnknownError = 2, // 服務沒有正常啟動後, 發生的錯誤原因
        DBError = 3, //服務沒有正常啟動後, 發生的DB原因
        DBException = 4, // 服務沒有正常啟動後, 發生的DB錯誤的詳盡描述
        /// <summary>
        /// An internal logic error found after a failed start-up, which needs a prompt fix.
        /// </summary>
        SystemInternalException = 5, // 服務沒有正常啟動後，發生的錯誤原因 for 程式實作邏輯有誤, 需IV 隨時補救
        IncorrectParameter = 6, // request JSON內容不合法
        DataNotFound = 7, // 查無request 指定物件
        SessionTimeout = 8, // session timeout
        NoPrivilege = 9, // no privilege to use this uuid
        IncorrectInput = 10, // 輸入格式不合法
        ExceedTheMaximum = 11, // 超過系統限制
        DuplicateNotAllowed = 12, // 資訊重複
    }
}
