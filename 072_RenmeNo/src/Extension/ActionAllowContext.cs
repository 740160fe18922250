/*
 * Read-only context given to each filter's OnActionAllow after an AllowProceed stops the call. It
 * holds the arguments, method, target and the Memo the AllowProceed carried.
 */
using System;
using System.Reflection;

namespace RenmeNo.Extension
{
    internal class ActionAllowContext : IActionAllowContext, IActionBaseContext
    {
        public Object[] Arguments { get; private set; }

        public MethodInfo Method { get; private set; }

        /// <summary>
        /// This is a getter, not a stored value, so it reads the invocation's return value at the
        /// moment the filter calls it.
        /// </summary>
        public Func<object> ReturnValue { get; private set; }

        public string Memo { get; private set; }

        public object InvocationTarget { get; private set; }
        
        protected internal ActionAllowContext(object[] Arguments, MethodInfo Method, object InvocationTarget, Func<object> ReturnValue, string Memo)
        {
            this.Arguments = Arguments;
            this.Method = Method;
            this.ReturnValue = ReturnValue;
            this.Memo = Memo;
            this.InvocationTarget = InvocationTarget;
        }

        
    }
}
