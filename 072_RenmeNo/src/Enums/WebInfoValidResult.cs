namespace RenmeNo.Enums
{
    /// <summary>
    /// 安装过程的 Web 相关参数验证
    /// </summary>
    public enum WebInfoValidResult
    {
        /// <summary>
        /// Follows the same pattern: 0 means OK and failures are negative.
        /// </summary>
        OK = 0,
        InvalidPort = -1,
        CollisionPort = -2,
        InvalidWebSite = -3,
        /// <summary>The names the web info dialog (081) gives OK and CollisionPort.</summary>
        Valid = OK,
        PortCollision = CollisionPort
    }
}
