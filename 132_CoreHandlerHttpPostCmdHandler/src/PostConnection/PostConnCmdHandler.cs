/*
 * Dispatches an HTTP post command to a handler class in this namespace chosen by URL and HTTP
 * method. The constructor maps the namespace's classes once through reflection; ProcessCommand
 * builds a method-specific name and a method-free name, prefers the first match, creates the
 * handler and calls its public Process method with a new dictionary built from the request
 * parameters. With no match the input parameters are returned as they are.
 */
using AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared;
using Core.Common.CommonDefinition.Paramter;
using Core.Common.CommonDefinition.Error;
using Core.Common.CommonDefinition.Extensions;
using Core.Utility.CommandUtil.Util;
using System;
using System.Reflection;
using System.Collections.Generic;

namespace Core.Handler.HttpPostCmdHandler.PostConnection
{
    public class PostConnCmdHandler
    {
        private readonly log4net.ILog m_log = Common.CommonDefinition.Log.LogFactory.CreateLogger("OSCE_iES");
        TMCM_UserInfo m_userInfo;
        readonly ReflectionUtil classUtil = new ReflectionUtil();

        Dictionary<string, string> m_cmdHandler = new Dictionary<string, string>();
        const string DEFAULT_HANDLER_PREFIX = "Ts";
        const string DEFAULT_HANDLER_POSTFIX = "PostCmdHandler";
        string m_namespace;

        public PostConnCmdHandler()
        {
            m_log.Debug(">>");
            try
            {
                m_namespace = GetType().Namespace + '.';
                m_cmdHandler = GetCmdHandlers(Assembly.GetExecutingAssembly(), GetType().Namespace);
            }
            catch (Exception e)
            {
                // Any reflection failure while building the map surfaces as InternalError, so the
                // dispatcher cannot be constructed.
                throw new BaseApiError(CMEFErrorCode.InternalError, "Command Handler Initialization Failed", e);
            }
        }

        public ParmDictionary ProcessCommand(ParmDictionary parms)
        {
            m_log.Debug(">>");
            // Starting from parms means an unmatched URL returns the request parameters as the
            // result.
            ParmDictionary result = parms;
            string apiMethod = "";
            string url = "";

            try
            {
                url = parms.GetString("URL");
                apiMethod = parms.GetString("HttpMethod");

                //Get TMCM user info
                m_userInfo = parms.GetTMCM_UserInfo("UserInfo");

                var className = "";
                // Example: URL /Foo/Bar with method post gives TSPOSTFOOBARPOSTCMDHANDLER and the
                // fallback TSFOOBARPOSTCMDHANDLER; the method-specific class wins when both exist.
                var fullHandLerName = GetHandlerName(url, apiMethod.ToUpper());

                //Get API end point handler (external api)
                var apiEndPointHandlerName = GetHandlerName(url); //without http method

                if (m_cmdHandler.ContainsKey(fullHandLerName))
                {
                    className = m_namespace + m_cmdHandler[fullHandLerName];
                }
                else if (m_cmdHandler.ContainsKey(apiEndPointHandlerName))//no http method in handler's name
                {
                    //external api
                    className = m_namespace + m_cmdHandler[apiEndPointHandlerName];
                }

                if (!string.IsNullOrEmpty(className))
                {
                    result = InvokeCmdHandler(Assembly.GetExecutingAssembly(), className, parms);
                }
            }
            catch (BaseApiError)
            {
                // Errors already typed as BaseApiError pass through unchanged; anything else
                // becomes InternalError.
                throw;
            }
            catch (Exception e)
            {
                throw new BaseApiError(CMEFErrorCode.InternalError, "Cannot Process Command", e);
            }
            return result;
        }

        string GetHandlerName(string url, string method = "")
        {
            // An empty method adds nothing, and the whole name is upper-cased, so URL and method
            // casing do not affect the lookup.
            var handlerName = $"{DEFAULT_HANDLER_PREFIX}{(string.IsNullOrEmpty(method) ? "" : method)}{url.Replace("/", "")}{DEFAULT_HANDLER_POSTFIX}";
            return handlerName.ToUpper();
        }

        Dictionary<string, string> GetCmdHandlers(Assembly assembly, string nameSpace)
        {
            return classUtil.GetAllClassesInNamespace(assembly, nameSpace);
        }

        ParmDictionary InvokeCmdHandler(Assembly assembly, string handlerName, ParmDictionary parms)
        {
            m_log.Debug($">> [handlerName]={handlerName}");
            return IlogExtensions.TryCatchLogThrow<ParmDictionary>(m_log, () =>
            {
                return _InvokeCmdHandler(handlerName, parms, out object[] parameters);
            });
        }


        private static ParmDictionary _InvokeCmdHandler(string handlerName, ParmDictionary parms, out object[] parameters)
        {
            // The handler is resolved in the executing assembly by full name; an unknown name
            // yields null and CreateInstance throws.
            Type handlerType = Assembly.GetExecutingAssembly().GetType(handlerName);
            object handlerObj = Activator.CreateInstance(handlerType);
            // The handler receives a new ParmDictionary constructed from parms, not parms itself,
            // and its return value becomes the command result.
            parameters = new object[] { new ParmDictionary(parms) };
            var result = (ParmDictionary)handlerType.InvokeMember("Process",
                                BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod,
                                null,
                                handlerObj,
                                parameters);
            return result;
        }
    }
}
