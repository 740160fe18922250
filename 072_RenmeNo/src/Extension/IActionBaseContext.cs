using System.Reflection;

namespace RenmeNo.Extension
{
    /// <summary>
    /// This holds the members shared by every interception context: the arguments, the method and
    /// the target object.
    /// </summary>
    public interface IActionBaseContext
    {
        /// <summary>
        /// 执行方法时用的参数
        /// </summary>
        object[] Arguments { get; }
        /// <summary>
        /// 方法执行时的方法信息
        /// </summary>
        MethodInfo Method { get; }
        /// <summary>
        /// 方法所在类
        /// </summary>
        object InvocationTarget { get; }
    }
}
