/*
 * Context given to OnActionExecuted after the target returns. It pairs a getter and a setter over
 * the invocation's return value, so a filter can inspect or replace what the caller receives.
 */
using System;
using System.Reflection;

namespace RenmeNo.Extension
{
    internal class ActionContexted : IActionContexted, IActionBaseContext
    {
        public Object[] Arguments { get; private set; }

        public MethodInfo Method { get; private set; }
        /// <summary>
        /// A value set here is what later filters' ReturnValue getters return, since both act on
        /// the same invocation.
        /// </summary>
        public Action<object> SetReturnValue { get; private set; }

        public object InvocationTarget { get; private set; }

        public Func<object> ReturnValue { get; private set; }
        
        protected internal ActionContexted(object[] Arguments, MethodInfo Method, object InvocationTarget, Action<object> SetReturnValue, Func<object> ReturnValue)
        {
            this.Arguments = Arguments;
            this.Method = Method;
            this.InvocationTarget = InvocationTarget;
            this.SetReturnValue = SetReturnValue;
            this.ReturnValue = ReturnValue;
        }

        
    }
}
