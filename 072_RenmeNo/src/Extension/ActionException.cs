/*
 * Context passed to ExceptionProxyAttribute.OnException when the proxied call fails: everything
 * the Executed context has, plus the caught exception in Ex. Through SetReturnValue a handler can
 * supply the result the caller gets if the exception is not rethrown.
 */
using System;
using System.Reflection;

namespace RenmeNo.Extension
{
    internal class ActionException : IActionException, IActionContexted, IActionBaseContext
    {
        public Object[] Arguments { get; private set; }

        public MethodInfo Method { get; private set; }


        public Action<object> SetReturnValue { get; private set; }

        public object InvocationTarget { get; private set; }

        public Func<object> ReturnValue { get; private set; }
        public Exception Ex { get; private set; }
        protected internal ActionException(Object[] Arguments, MethodInfo Method, object InvocationTarget, Action<object> SetReturnValue, Func<object> ReturnValue, Exception Ex)
        {
            this.Arguments = Arguments;
            this.Method = Method;
            this.InvocationTarget = InvocationTarget;
            this.SetReturnValue = SetReturnValue;
            this.ReturnValue = ReturnValue;
            this.Ex = Ex;
        }

        
    }
}
