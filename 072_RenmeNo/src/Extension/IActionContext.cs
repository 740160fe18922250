using System;

namespace RenmeNo.Extension
{
    /// <summary>
    /// 方法执行前的执行上下文
    /// </summary>
    public interface IActionContext : IActionBaseContext
    {
        /// <summary>
        /// 设置方法执行时的参考
        /// </summary>
        Action<int, object> SetArgumentValue { get; }
    }
}
