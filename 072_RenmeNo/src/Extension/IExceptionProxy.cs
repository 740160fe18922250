namespace RenmeNo.Extension
{
    /// <summary>
    /// 方法异常处理代理扩展
    /// </summary>
    internal interface IExceptionProxy
    {
        /// <summary>
        /// 发生异常
        /// </summary>
        void OnException(IActionException actionException);
    }
}
