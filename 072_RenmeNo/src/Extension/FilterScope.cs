namespace RenmeNo.Extension
{
    /// <summary>
    /// 表示过滤器应用在方法上还是类上 
    /// </summary>
    public enum FilterScope
    {
        /// <summary>
        /// 过滤器没有设置范围
        /// </summary>
        None = 0,

        /// <summary>
        /// 过滤器应用在方法上
        /// </summary>
        Method = 1,

        /// <summary>
        /// 过滤器应用在类上
        /// </summary>
        Class =
    2,
    }
}
