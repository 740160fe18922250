/*
 * Writes a log line for each proxied call through the target's Log delegate at three points:
 * before execution, after execution, and when the call is allowed. Each hook builds a
 * name-to-value map of the method's arguments with the shared getInfo delegate. That delegate
 * masks parameters named by a SecureAttribute and logs an interface-typed parameter by its name
 * instead of its value. The map, and the return value after execution or on allow, are serialized
 * to JSON, unescaped, and placed into LogFormatManager formats. Parameterless methods use the
 * shorter variants, and nothing is written when the target's Log is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using RenmeNo.Commons;
using RenmeNo.Enums;
using RenmeNo.Extension;

namespace RenmeNo.Attributes
{
    /// <summary>
    /// 寫進WixCustomAction.log
    /// </summary>
    public class LogBaseProxyAttribute : BaseProxyAttribute
    {
        /// <summary>
        /// 處理AOP的Delegate
        /// </summary>
        Func<MethodInfo, object[], Dictionary<string, object>> getInfo =
        (info, args) =>
        {
            // Keys are parameter names, which are unique within a method, so Add never meets a
            // duplicate key.
            var dictionary = new Dictionary<string, object>();

            var param = info.GetParameters();

            // Each SecureAttribute names one parameter, by ParamterName, whose value is masked
            // before logging.
            var array = info.GetCustomAttributes<SecureAttribute>();

            // Assumes args lines up with the parameters index by index and is at least as long.
            for (int i = 0; i < param.Length; i++)
            {
                // An interface-typed parameter stores its own name. Otherwise the value goes
                // through ConvertExtension.Mask only when a SecureAttribute names the parameter
                // and its string form is non-empty, and else the raw argument is stored. Example:
                // a secured string parameter with value abc is stored masked, while the same
                // parameter with null skips masking and is stored as null.
                dictionary.Add(param[i].Name,
                    !param[i].ParameterType.IsInterface
                    ? array.Any(j => j.ParamterName == param[i].Name) && !string.IsNullOrEmpty((args[i] ?? string.Empty).ToString())
                        ? ConvertExtension.Mask(args[i].ToString())
                        : args[i]
                        : (object)param[i].Name
                    );
            }

            return dictionary;
        };

        /// <summary>
        /// 方法執行前
        /// </summary>
        /// <param name="actionExecutingContext"></param>
        public override void OnActionExecuting(IActionContext actionExecutingContext)
        {
            // The target is expected to be a BaseLib; Log is called with a level and a message,
            // and a null Log turns off logging for the call.
            var log = (actionExecutingContext.InvocationTarget as RenmeNo.Commons.BaseLib).Log;

            if (log != null)
            {
                var info = getInfo(actionExecutingContext.Method, actionExecutingContext.Arguments);

                // An empty map means a parameterless method, which selects BaseInput with just
                // namespace, type and method name; otherwise BaseInputArgs adds the arguments
                // JSON. Regex.Unescape turns escape sequences in the serialized text back into
                // their characters.
                log(LogLevelEx.DEFAULT,
                    (info.Count == 0)
                    ? string.Format(LogFormatManager.BaseInput,
                                                actionExecutingContext.Method.DeclaringType.Namespace,
                                                actionExecutingContext.Method.DeclaringType.Name,
                                                actionExecutingContext.Method.Name)
                    : string.Format(LogFormatManager.BaseInputArgs,
                                                actionExecutingContext.Method.DeclaringType.Namespace,
                                                actionExecutingContext.Method.DeclaringType.Name,
                                                actionExecutingContext.Method.Name,
                                                Regex.Unescape(info.JsonConvertTo()))
                    );
            }
        }
        /// <summary>
        /// 方法執行後
        /// </summary>
        /// <param name="actionExecutedContext"></param>
        public override void OnActionExecuted(IActionContexted actionExecutedContext)
        {
            var log = (actionExecutedContext.InvocationTarget as RenmeNo.Commons.BaseLib).Log;

            if (log != null)
            {
                var info = getInfo(actionExecutedContext.Method, actionExecutedContext.Arguments);

                // Void and interface return types are logged by type name; other results are
                // serialized, with a leading newline for class instances so their JSON starts on
                // its own line. A null return value is logged without the leading newline.
                var re = string.Equals(actionExecutedContext.Method.ReturnType.Name, "Void")
                    ? "Void"
                    : actionExecutedContext.Method.ReturnType.IsInterface
                        ? actionExecutedContext.Method.ReturnType.Name
                        : $"{((actionExecutedContext.ReturnValue()?.GetType().IsClass ?? false) ? $"{Environment.NewLine}" : "")}" + Regex.Unescape(actionExecutedContext.ReturnValue().JsonConvertTo());

                // Same format choice as before execution, with the return text as the extra final
                // argument in both variants.
                log(LogLevelEx.DEFAULT,
                    (info.Count == 0)
                    ? string.Format(LogFormatManager.BaseOutput,
                                                actionExecutedContext.Method.DeclaringType.Namespace,
                                                actionExecutedContext.Method.DeclaringType.Name,
                                                actionExecutedContext.Method.Name,
                                                re)
                    : string.Format(LogFormatManager.BaseOutputArgs,
                                                actionExecutedContext.Method.DeclaringType.Namespace,
                                                actionExecutedContext.Method.DeclaringType.Name,
                                                actionExecutedContext.Method.Name,
                                                Regex.Unescape(info.JsonConvertTo()),
                                                re)
                    );
            }
        }
        /// <summary>
        /// 方法被允許後
        /// </summary>
        /// <param name="actionAllowContext"></param>
        public override void OnActionAllow(IActionAllowContext actionAllowContext)
        {
            var log = (actionAllowContext.InvocationTarget as RenmeNo.Commons.BaseLib).Log;

            if (log != null)
            {
                var info = getInfo(actionAllowContext.Method, actionAllowContext.Arguments);

                // Built the same way as in OnActionExecuted: Void, the interface's type name, or
                // the serialized return value.
                var re = string.Equals(actionAllowContext.Method.ReturnType.Name, "Void")
                    ? "Void"
                    : actionAllowContext.Method.ReturnType.IsInterface
                        ? actionAllowContext.Method.ReturnType.Name
                        : $"{((actionAllowContext.ReturnValue()?.GetType().IsClass ?? false) ? $"{Environment.NewLine}" : "")}" + Regex.Unescape(actionAllowContext.ReturnValue().JsonConvertTo());

                // Both allow formats also receive the context's Memo as their final argument;
                // BaseAllow is used for parameterless methods and BaseAllowReturn otherwise.
                log(LogLevelEx.DEFAULT,
                    (info.Count == 0)
                    ? string.Format(LogFormatManager.BaseAllow,
                                                actionAllowContext.Method.DeclaringType.Namespace,
                                                actionAllowContext.Method.DeclaringType.Name,
                                                actionAllowContext.Method.Name,
                                                re,
                                                actionAllowContext.Memo)
                    : string.Format(LogFormatManager.BaseAllowReturn,
                                                actionAllowContext.Method.DeclaringType.Namespace,
                                                actionAllowContext.Method.DeclaringType.Name,
                                                actionAllowContext.Method.Name,
                                                Regex.Unescape(info.JsonConvertTo()),
                                                re,
                                                actionAllowContext.Memo)
                    );
            }
        }
    }
}
