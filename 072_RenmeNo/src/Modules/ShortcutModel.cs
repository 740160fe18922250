namespace RenmeNo.Modules
{
    /// <summary>
    /// 捷徑建立類
    /// </summary>
    public class ShortcutModel
    {
        /// <summary>
        /// 捷徑類檔案方案名稱(capCreateShortcut)
        /// </summary>
        public string Arguments { get; set; }

        /// <summary>
        /// 捷徑描述
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// HotKey
        /// </summary>
        public string Hotkey { get; set; }

        /// <summary>
        ///  Icon 路徑 可以是多個的 Icon 路徑
        /// </summary>
        public string IconLocation { get; set; }

        /// <summary>
        /// 建立捷徑在指定機碼路徑
        /// </summary>
        public string RelativePath { get; set; }

        /// <summary>
        /// 捷徑指定目標路徑
        /// </summary>
        public string TargetPath { get; set; }

        /// <summary>
        /// 捷徑要開啟視窗型態
        /// </summary>
        public int WindowStyle { get; set; }

        /// <summary>
        /// 指定在所建立的工作目錄中，如果指定目標路徑也支援直接使用 "TempFolder" 為臨時目錄
        /// </summary>
        public string WorkingDirectory { get; set; }
    }
}
