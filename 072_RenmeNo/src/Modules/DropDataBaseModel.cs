namespace RenmeNo.Modules
{

    /// <summary>
    /// 表示刪除資料庫實體欄位
    /// </summary>
    public class DropDataBaseModel
    {
        /// <summary>
        /// Get or Set 錯誤堆疊條列資訊
        /// </summary>
        public string StackError { get; set; }

        /// <summary>
        /// Get or Set 錯誤訊息條列資訊
        /// </summary>
        public string ErrorMsg { get; set; }

        /// <summary>
        /// Get or Set 錯誤代碼
        /// </summary>
        public int ErrorCode { get; set; }

    }
}
