/*
 * Context given to OnActionExecuting before the target runs. SetArgumentValue is wired by
 * BaseClassProxy to the invocation, so a filter can replace argument i and the target then
 * receives the new value.
 */
using System;
using System.Reflection;

namespace RenmeNo.Extension
{
    internal class ActionContext : IActionContext, IActionBaseContext
    {
        public Object[] Arguments { get; private set; }

        public MethodInfo Method { get; private set; }

        public Action<int, object> SetArgumentValue { get; private set; }

        public object InvocationTarget { get; private set; }
        
        protected internal ActionContext(Object[] Arguments, MethodInfo Method, Action<int, object> SetArgumentValue, object InvocationTarget)
        {
            this.Arguments = Arguments;
            this.Method = Method;
            this.SetArgumentValue = SetArgumentValue;
            this.InvocationTarget = InvocationTarget;
        }

        
    }
}
