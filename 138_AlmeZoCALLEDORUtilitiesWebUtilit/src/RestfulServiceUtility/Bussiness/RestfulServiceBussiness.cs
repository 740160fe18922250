// Declared nowhere in the product's code: written from the callers in 138 (RestfulServiceBaseHandler,
// RestfulServiceAuthentication). 042's inventory StringTableUtility (another namespace) loads only its own
// four tables, not APIErrorMessage.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility;
using AlmeZo.CALLEDOR.Utilities.WebUtilities.XmlUtility;

namespace AlmeZo.CALLEDOR.Utilities.CALLEDORUtilities.RestfulServiceUtility.NET.Bussiness
{
    /// <summary>Display names of the console's string table (WebUI\WebApp\App_Data\StringTable.xml under the install path).</summary>
    public sealed class StringTableUtility
    {
        public static StringTableUtility Instance { get; } = new StringTableUtility();

        private readonly StringTableXmlWrapper m_table;

        private StringTableUtility()
        {
            SystemConfigurationXmlWrapper xmlCfg = new SystemConfigurationXmlWrapper(true);
            m_table = XmlResourceManager.GetStringTableResource(xmlCfg.GetValueByParameterName("m_strTMS_InstallPath") + @"WebUI\WebApp\App_Data\StringTable.xml",
                xmlCfg.GetValueByParameterName("m_strTMS_Language"));
        }

        /// <summary>The string's display name in any category of the table, or an empty string.</summary>
        public string GetDisplayNameByID(string strTableName, string strID)
        {
            Dictionary<string, string> table = m_table.GetIdDisplayNameByTableName(strTableName);
            string name;
            return strID != null && table.TryGetValue(strID, out name) ? name : string.Empty;
        }
    }

    /// <summary>
    /// Routes a request of the legacy REST handler to a controller class: the last two URL segments name the
    /// controller (a class of one of the added namespaces, "Controller" suffix optional, any case) and the
    /// sub-action; the method named by the action argument is called on a new instance that gets the HttpContext.
    /// </summary>
    public class RestfulServiceMessageRouter
    {
        public delegate void ActionExceptionHandler(HttpContext ctx, string action, Exception ex);
        public event ActionExceptionHandler OnActionException;

        private readonly List<Namespace> m_namespaces = new List<Namespace>();

        public RestfulServiceMessageRouter(bool isReusable)
        {
        }

        public void AddNamespace(string ns, Assembly asm)
        {
            m_namespaces.Add(new Namespace(ns, asm));
        }

        public bool InvokeAction(HttpContext ctx, string action)
        {
            string[] segments = ctx.Request.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            return segments.Length >= 2 && InvokeAction(ctx, segments[segments.Length - 2], action, null, null);
        }

        /// <summary>False when no such controller or method; an exception of the action goes to OnActionException.</summary>
        public bool InvokeAction(HttpContext ctx, string controller, string action, Type[] argTypes, object[] args)
        {
            foreach (Namespace ns in m_namespaces)
            {
                if (!ns.IsValid) continue;
                Type type = ns.asm.GetType(ns.name + "." + controller, false, true) ?? ns.asm.GetType(ns.name + "." + controller + "Controller", false, true);
                MethodInfo method = type == null ? null : type.GetMethod(action, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase, null, argTypes ?? Type.EmptyTypes, null);
                if (method == null) continue;
                object instance = Activator.CreateInstance(type);
                PropertyInfo context = type.GetProperty("RequestContext", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (context != null) context.SetValue(instance, ctx);
                try
                {
                    method.Invoke(instance, args);
                }
                catch (Exception ex)
                {
                    if (OnActionException != null) OnActionException(ctx, action, ex);
                }
                return true;
            }
            return false;
        }
    }
}
