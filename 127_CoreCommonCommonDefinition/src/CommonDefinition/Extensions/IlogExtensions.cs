// Written from its callers (127's CmService wrappers; imported as CommonDefinition.Extensions and
// Core.Common.CommonDefinition.Extensions: one class, under the Core.Common name).
using System;
using Core.Common.CommonDefinition.Log;
using log4net;

namespace Core.Common.CommonDefinition.Extensions
{
    public static class IlogExtensions
    {
        private static readonly ILog s_log = LogFactory.CreateLogger("OSCE_iES");

        /// <summary>Runs the call; an exception is logged and the default of T comes back instead.</summary>
        public static T TryCatchException<T>(Func<T> func)
        {
            try
            {
                return func();
            }
            catch (Exception e)
            {
                s_log.Error(e.ToString());
                return default(T);
            }
        }

        /// <summary>Runs the call; an exception is logged and not passed on.</summary>
        public static void TryCatchException(Action action)
        {
            TryCatchException(() => { action(); return 0; });
        }

        /// <summary>Runs the call; an exception is logged on the given logger and thrown on (124, 132).</summary>
        public static T TryCatchLogThrow<T>(this ILog log, Func<T> func)
        {
            try
            {
                return func();
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
                throw;
            }
        }

        /// <summary>The same for a call without a result (132 TsAuditingPostCmdHandler).</summary>
        public static void TryCatchLogThrow(this ILog log, Action action)
        {
            TryCatchLogThrow(log, () => { action(); return 0; });
        }
    }
}
