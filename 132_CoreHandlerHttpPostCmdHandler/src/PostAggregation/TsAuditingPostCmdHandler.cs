/*
 * Writes audit records after an HTTP post command by finding, through reflection, an audit handler
 * class in the sibling Audit namespace whose name is built from the request URL, then calling its
 * public Process method with the same parameter dictionary. The handler map is built once in the
 * constructor; each Process call derives the name, looks it up and invokes the match. Whether
 * failures are thrown as BaseApiError or only logged depends on an IsThrowException flag kept on
 * the instance.
 */
using Core.Utility.CommandUtil.Util;
using Core.Common.CommonDefinition.Error;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Entity;
using Core.Handler.HttpPostCmdHandler.Interface;
using Core.Common.CommonDefinition.Extensions;
using Core.Common.CommonDefinition.Paramter;

namespace Core.Handler.HttpPostCmdHandler.PostAggregation
{
    public class TsAuditingPostCmdHandler : IPostCmdHandler
    {
        private readonly log4net.ILog m_log = Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        readonly ReflectionUtil classUtil = new ReflectionUtil();
        Dictionary<string, string> m_auditCmdHandlers = new Dictionary<string, string>();
        string m_auditCmdHandlerNamespace;
        const string DEFAULT_CALLER_NAME = "InvokeMethod";
        const string DEFAULT_AUDIT_HANDLER_PREFIX = "Ts";
        const string DEFAULT_AUDIT_HANDLER_SUFFIX = "AuditPostCmdHandler";


        /// <summary>
        /// Maps URL-derived names to the shorter names used by audit handler classes.
        /// </summary>
        MyDictionary<string, string> longName2ShortNameDic = new MyDictionary<string, string>()
        {
            { "SuspiciousObjectsBackendUserDefinedSOResourceList", "SOBackendUDSOResourceList" }
        };
        /// <summary>
        /// Defaults to throwing; a request carrying IsThrowException changes it for this and every
        /// later call on the instance until another request sets it.
        /// </summary>
        private bool isThrowException = true;

        public TsAuditingPostCmdHandler()
        {
            m_auditCmdHandlerNamespace = GetType().Namespace + ".Audit";
            // Keys are compared with an upper-cased name in _Process, and values are appended to
            // the namespace to form the full class name.
            m_auditCmdHandlers = classUtil.GetAllClassesInNamespace(System.Reflection.Assembly.GetExecutingAssembly(), m_auditCmdHandlerNamespace);
        }

        public ParmDictionary Process(ParmDictionary parms)
        {
            m_log.Debug(">>");
            IlogExtensions.TryCatchLogThrow(m_log,
                () =>
                {
                    _Process(parms);
                });
            // Returns the same dictionary it received; any changes come from the audit handler,
            // which is given this instance.
            return parms;
        }

        private void _Process(ParmDictionary parms)
        {
            try
            {
                // Frame 0 is this method, so frame 1 is whatever directly called it; its name
                // decides below whether a missing handler is an error.
                var callerMethodName = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name;
                m_log.Debug($"[Caller name]={callerMethodName}");
                var endPointHandlerName = parms.GetString("URL");
                if (parms.ContainsKey("IsThrowException"))
                {
                    this.isThrowException = parms.GetBool("IsThrowException");
                }



                // Example: URL /SuspiciousObjectsBackendUserDefinedSOResourceList becomes
                // TSSOBACKENDUDSORESOURCELISTAUDITPOSTCMDHANDLER.
                var auditHandlerName =
                    $"{DEFAULT_AUDIT_HANDLER_PREFIX}{this._GetClassMiddleName(endPointHandlerName)}{DEFAULT_AUDIT_HANDLER_SUFFIX}".ToUpper();
                // When no handler matches and the caller is not InvokeMethod, nothing is written
                // and no error is raised.
                if (m_auditCmdHandlers.ContainsKey(auditHandlerName))
                {
                    var className = m_auditCmdHandlerNamespace + '.' + m_auditCmdHandlers[auditHandlerName];
                    InvokeAuditPostCmdHandler(className, parms);
                }
                else if (callerMethodName == DEFAULT_CALLER_NAME)
                {
                    var errorMessage = $"Failed to write auditing log - Cannot find audit post command handler file: {auditHandlerName}";
                    if (this.isThrowException)
                    {
                        // This error is caught by the general handler below and rethrown wrapped
                        // as Failed to write auditing log.
                        throw new BaseApiError(CMEFErrorCode.FeatureNotSupport, errorMessage);
                    }
                    else
                    {
                        m_log.Info(errorMessage);
                    }
                }
            }
            catch (TargetInvocationException invocationError) when (invocationError.InnerException is BaseApiError)
            {
                if (this.isThrowException)
                {
                    // InvokeMember wraps errors thrown inside the audit handler in
                    // TargetInvocationException; the inner BaseApiError is rethrown with its
                    // original stack trace so callers see the handler's own error code.
                    ExceptionDispatchInfo.Capture(invocationError.InnerException).Throw();
                    throw;
                }
                else
                {
                    m_log.Info($"[Exception]={invocationError.InnerException.Message}");
                }
            }
            catch (Exception error)
            {
                if (this.isThrowException)
                {
                    // Any other failure, including a handler type that cannot be found or created,
                    // becomes a FeatureNotSupport error keeping the cause as inner exception.
                    throw new BaseApiError(CMEFErrorCode.FeatureNotSupport, "Failed to write auditing log.", error);
                }
                else
                {
                    m_log.Info($"[Exception]={error.Message}");
                }
            }
        }

        protected string _GetClassMiddleName(string url)
        {
            // Only slashes are removed, so /A/B yields AB; names not in the map are used
            // unchanged.
            var className = url.Replace("/", "");
            if (longName2ShortNameDic.TryGetValue(className, out var newClassName))
            {
                className = newClassName;
            }

            return className;

        }
        private void InvokeAuditPostCmdHandler(string handlerName, ParmDictionary parms)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // GetType returns null for an unknown name, which makes CreateInstance throw; the
            // handler needs a public parameterless constructor and a public instance Process
            // method taking the parameter dictionary.
            Type handlerType = assembly.GetType(handlerName);
            object handlerObj = Activator.CreateInstance(handlerType);
            object[] parameters = new object[] { parms };
            handlerType.InvokeMember("Process",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                null,
                handlerObj,
                parameters);
        }
    }
}
