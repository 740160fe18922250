namespace RenmeNo.Extension
{
    /// <summary>
    /// 代理扩展上下文
    /// </summary>
    internal interface IBaseProxy
    {
        /// <summary>
        /// 发生在Action之前
        /// </summary>
        void OnActionExecuting(IActionContext actionExecutingContext);
        /// <summary>
        /// 发生在Action之后
        /// </summary>
        void OnActionExecuted(IActionContexted actionExecutedContext);

        /// <summary>
        /// The context supplies the return value as a Func, so it is read when called, not captured
        /// when the context is built.
        /// </summary>
        void OnActionAllow(IActionAllowContext actionAllowContext);
    }
}
