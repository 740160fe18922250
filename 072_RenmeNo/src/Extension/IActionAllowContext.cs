using System;

namespace RenmeNo.Extension
{
    /// <summary>
    /// 方法返回时的上下文基类
    /// </summary>
    public interface IActionAllowContext : IActionBaseContext
    {
        /// <summary>
        /// 执行方法后返回的值
        /// </summary>
        Func<object> ReturnValue { get; }
        /// <summary>
        /// 备忘
        /// </summary>
        string Memo { get; }

    }
}
