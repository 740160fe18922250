namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared
{
	/// <summary>
	/// Only Feature and Hotfix content is parsed as JSON for a title.
	/// </summary>
	public enum NewsType
	{
		/// <summary>
		/// 緊急通告
		/// </summary>
		Announce = 1,

		/// <summary>
		/// 功能新聞
		/// </summary>
		Feature = 2,

		/// <summary>
		/// 安全性公告
		/// </summary>
		Hotfix = 3,

		/// <summary>
		/// 上次完整維護時間
		/// </summary>
		LastMaintenanceCompletedTime = 4
	};
}
