using System;

namespace RenmeNo.Extension
{
    /// <summary>
    /// 方法异常时的上下文
    /// </summary>
    public interface IActionException : IActionContexted, IActionBaseContext
    {
        /// <summary>
        /// 发生异常
        /// </summary>
        Exception Ex { get; }
    }
}
