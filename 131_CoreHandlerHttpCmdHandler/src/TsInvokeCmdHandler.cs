/*
 * Dispatches a command to a handler class chosen by name at run time. The "HandlerName" parameter
 * must be the full type name of a class in this assembly. That class is created through its public
 * parameterless constructor, and its public instance Process method is called with the same
 * parameter dictionary. The call runs through the logger's TryCatchLogThrow extension.
 */
using log4net;
using Core.Handler.HttpCmdHandler.Interface;
using Core.Common.CommonDefinition.Log;
using Core.Common.CommonDefinition.Paramter;
using System;
using System.Reflection;
using Core.Common.CommonDefinition.Extensions;

namespace Core.Handler.HttpCmdHandler
{
    public class TsInvokeCmdHandler : IInvokeCmdHandler
    {
        readonly ILog m_log = LogFactory.CreateLogger("OSCE_iES");

        public ParmDictionary InvokeCmdHandler(ParmDictionary parms)
        {
            var handlerName = parms.GetString("HandlerName");
            m_log.Debug($">> [handlerName]={handlerName}, [parms]={parms}");

            return m_log.TryCatchLogThrow(() => _InvokeCmdHandler(parms, handlerName, out object[] parmsForInvoke));            
        }

        private static ParmDictionary _InvokeCmdHandler(ParmDictionary parms, string handlerName, out object[] parmsForInvoke)
        {
            // If no type matches the name, GetType returns null and CreateInstance then throws, so
            // a misspelled handler name fails at this point.
            Type type = Assembly.GetExecutingAssembly().GetType(handlerName);
            object obj = Activator.CreateInstance(type);
            parmsForInvoke = new object[] { parms };
            return (ParmDictionary)type.InvokeMember("Process", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, obj, parmsForInvoke);
        }
    }
}
