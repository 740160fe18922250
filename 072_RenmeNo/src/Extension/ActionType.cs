namespace RenmeNo.Extension
{
    public enum ActionType
    {
        /// <summary>
        /// 全部Action
        /// </summary>
        All,
        /// <summary>The name BaseClassProxy gives All.</summary>
        None = All,
        /// <summary>
        /// 发生在Action之前
        /// </summary>
        OnActionExecuting,
        /// <summary>
        /// 发生在Action之后
        /// </summary>
        OnActionExecuted,

        /// <summary>
        /// This is the stage after Executing and Executed. It gives the intercepted call a context
        /// holding the return value and a memo.
        /// </summary>
        OnActionAllow
    }
}
