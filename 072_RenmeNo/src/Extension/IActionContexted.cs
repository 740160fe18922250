using System;

namespace RenmeNo.Extension
{
    /// <summary>
    /// 方法执行后的上下文
    /// </summary>
    public interface IActionContexted : IActionBaseContext
    {
        /// <summary>
        /// 设置方法执行后返回的值
        /// </summary>
        Action<object> SetReturnValue { get; }
        /// <summary>
        /// 执行方法后返回的值
        /// </summary>
        Func<object> ReturnValue { get; }
    }
}
