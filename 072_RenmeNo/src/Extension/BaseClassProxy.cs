/*
 * Castle DynamicProxy interceptor that wraps each proxied call in filter attributes taken from the
 * target class and method. OnActionExecuting hooks run class-first, then the target runs, then
 * OnActionExecuted hooks run method-first, so class filters enclose method filters. An
 * AllowProceed stops the chain, supplies the return value and triggers the OnActionAllow hooks.
 * Any other exception goes to ExceptionProxyAttribute handlers, method before class.
 */
using Castle.DynamicProxy;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RenmeNo.Commons;
using RenmeNo.Enums;

namespace RenmeNo.Extension
{
    internal class BaseClassProxy : IBaseInterceptor, IInterceptor
    {
        public void Intercept(IInvocation invocation)
        {
            // When the target is not a BaseLib the as-cast gives null and reading Log throws. The
            // catch swallows that and log stays null, which skips the error logging further down.
            Action<LogLevelEx, string> log = null;
            try
            {
                log = (invocation.InvocationTarget as BaseLib).Log;
            }
            catch (Exception ex) { }
            List<BaseProxyAttribute> filterClass = null;
            List<BaseProxyAttribute> filterMethod = null;
            List<ActionRemoveAttribute> remove = null;
            try
            {
                filterClass = (
                    (invocation.TargetType.GetCustomAttributes(typeof(BaseProxyAttribute), true) as IList<BaseProxyAttribute>).Select(i =>
                    {
                        // An unscoped class attribute counts as class scope. A missing name
                        // becomes the type name with Attribute removed, so LogAttribute becomes
                        // Log. That name is the key ActionRemoveAttribute matches on.
                        if (i.Scope == FilterScope.None)
                            i.Scope = FilterScope.Class;
                        if (String.IsNullOrEmpty(i.Name))
                            i.Name = i.GetType().Name.Replace("Attribute", "");
                        i.InvocationTarget = invocation.InvocationTarget;
                        return i;
                    })
                ).ToList();
                filterMethod = (
                    (invocation.MethodInvocationTarget.GetCustomAttributes(typeof(BaseProxyAttribute), true) as IList<BaseProxyAttribute>).Select(i =>
                    {
                        if (i.Scope == FilterScope.None)
                            i.Scope = FilterScope.Method;
                        if (String.IsNullOrEmpty(i.Name))
                            i.Name = i.GetType().Name.Replace("Attribute", "");
                        return i;
                    })
                ).ToList();
                remove = (invocation.MethodInvocationTarget.GetCustomAttributes(typeof(ActionRemoveAttribute), true) as IList<ActionRemoveAttribute>).ToList();

                // A method attribute with Class scope moves to the class list, and the reverse
                // also happens. Both additions run before the RemoveAll calls, because removing
                // first would drop a moved attribute from both lists.
                filterClass.AddRange(filterMethod.Where(i => i.Scope == FilterScope.Class));
                filterMethod.AddRange(filterClass.Where(i => i.Scope == FilterScope.Method));

                filterClass.RemoveAll(i => i.Scope == FilterScope.Method);
                filterMethod.RemoveAll(i => i.Scope == FilterScope.Class);

                // Lower Order runs first. OrderBy is stable, so attributes with equal orders keep
                // the order in which they were collected.
                filterClass = filterClass.OrderBy(i => i.Order).ToList();
                filterMethod = filterMethod.OrderBy(i => i.Order).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            try
            {
                // A hook is skipped when some method-level ActionRemoveAttribute has the same Name
                // and scope and an Action of None (every phase) or this phase. Each filter gets a
                // fresh context.
                foreach (var item in filterClass)
                    if (!remove.Any(i => i.Name == item.Name && i.Scope == FilterScope.Class && (i.Action == ActionType.None || i.Action == ActionType.OnActionExecuting)))
                        item.OnActionExecuting(new ActionContext(invocation.Arguments, invocation.MethodInvocationTarget, (i, j) => invocation.SetArgumentValue(i, j), invocation.InvocationTarget));
                foreach (var item in filterMethod)
                    if (!remove.Any(i => i.Name == item.Name && i.Scope == FilterScope.Method && (i.Action == ActionType.None || i.Action == ActionType.OnActionExecuting)))
                        item.OnActionExecuting(new ActionContext(invocation.Arguments, invocation.MethodInvocationTarget, (i, j) => invocation.SetArgumentValue(i, j), invocation.InvocationTarget));

                // If an Executing hook throws, Proceed never runs. An AllowProceed thrown there
                // skips the target entirely.
                invocation.Proceed();

                foreach (var item in filterMethod)
                    if (!remove.Any(i => i.Name == item.Name && i.Scope == FilterScope.Method && (i.Action == ActionType.None || i.Action == ActionType.OnActionExecuted)))
                        item.OnActionExecuted(new ActionContexted(invocation.Arguments, invocation.MethodInvocationTarget, invocation.InvocationTarget, (i) => invocation.ReturnValue = i, () => invocation.ReturnValue));
                foreach (var item in filterClass)
                    if (!remove.Any(i => i.Name == item.Name && i.Scope == FilterScope.Class && (i.Action == ActionType.None || i.Action == ActionType.OnActionExecuted)))
                        item.OnActionExecuted(new ActionContexted(invocation.Arguments, invocation.MethodInvocationTarget, invocation.InvocationTarget, (i) => invocation.ReturnValue = i, () => invocation.ReturnValue));
            }
            catch (AllowProceed ap)
            {
                // With SaftParseReturn the value is serialized through JsonConvertTo and then
                // deserialized as the method's declared return type. Otherwise it is assigned as
                // it is.
                invocation.ReturnValue = ap.SaftParseReturn ? JsonConvert.DeserializeObject(ap.ReturnValue.JsonConvertTo<object>(), invocation.Method.ReturnType) : ap.ReturnValue;

                // Allow hooks run method first, then class. They can only read the return value.
                foreach (var item in filterMethod)
                    if (!remove.Any(i => i.Name == item.Name && i.Scope == FilterScope.Method && (i.Action == ActionType.None || i.Action == ActionType.OnActionAllow)))
                        item.OnActionAllow(new ActionAllowContext(invocation.Arguments, invocation.MethodInvocationTarget, invocation.InvocationTarget, () => invocation.ReturnValue, ap.Memo));
                foreach (var item in filterClass)
                    if (!remove.Any(i => i.Name == item.Name && i.Scope == FilterScope.Class && (i.Action == ActionType.None || i.Action == ActionType.OnActionAllow)))
                        item.OnActionAllow(new ActionAllowContext(invocation.Arguments, invocation.MethodInvocationTarget, invocation.InvocationTarget, () => invocation.ReturnValue, ap.Memo));
            }
            catch (Exception ex)
            {
                var proxyMethod = invocation.MethodInvocationTarget.GetCustomAttribute<ExceptionProxyAttribute>(true) ?? new ExceptionProxyAttribute(false);
                if (log != null)
                {
                    var ExInvocation = ex.ToString();
                    var ArgumentsInvocation = new Dictionary<string, object>();
                    var parameters = invocation.Method.GetParameters();
                    for (int i = 0; i < parameters.Length; i++)
                    if (!parameters[i].ParameterType.IsInterface && parameters[i].ParameterType.BaseType?.Name != "MulticastDelegate")
                    ArgumentsInvocation.Add(parameters[i].Name, invocation.Arguments[i]);
                    var ReturnInvocation = invocation.Method.ReturnType.Name == "Void" ? "Void" : invocation.ReturnValue.JsonConvertTo<object>();
                    log(LogLevelEx.ERROR, string.Format(LogFormatManager.DefaultEx, invocation.Method.DeclaringType.Namespace, invocation.Method.DeclaringType.Name, invocation.Method.Name, ArgumentsInvocation.JsonConvertTo<Dictionary<string, object>>(), ReturnInvocation, ExInvocation));
                }
                // The method-level handler runs first. If its Throw is set, the exception is
                // rethrown and the class-level handler is never called.
                proxyMethod.OnException(new ActionException(invocation.Arguments, invocation.MethodInvocationTarget, invocation.InvocationTarget, (i) => invocation.ReturnValue = i, () => invocation.ReturnValue, ex));
                if (proxyMethod.Throw)
                    throw ex;

                var proxyClass = invocation.TargetType.GetCustomAttribute<ExceptionProxyAttribute>(true) ?? new ExceptionProxyAttribute(false);
                proxyClass.OnException(new ActionException(invocation.Arguments, invocation.MethodInvocationTarget, invocation.InvocationTarget, (i) => invocation.ReturnValue = i, () => invocation.ReturnValue, ex));
                // If neither handler rethrows, the exception is swallowed. The caller then gets
                // whatever ReturnValue holds, which a handler may have set through SetReturnValue.
                if (proxyClass.Throw)
                    throw ex;
            }
        }


    }
}
