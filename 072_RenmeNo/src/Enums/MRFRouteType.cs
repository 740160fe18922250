namespace RenmeNo.Enums
{
    /// <summary>
    /// SMTP 连线方式
    /// </summary>
    public enum MRFRouteType
    {
        /// <summary>
        /// 直接连线
        /// </summary>
        Direct = 0,
        /// <summary>
        /// 代理服务器连线
        /// </summary>
        Proxy = 1,
        /// <summary>
        /// 转送邮件
        /// </summary>
        PortForward = 2,
    }
}
