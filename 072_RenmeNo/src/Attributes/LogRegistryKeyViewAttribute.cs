/*
 * Writes registry-view markers around proxied calls on a RegistryKeyRepository: a start line
 * before execution and an end line after, each carrying the view of the repository's BaseKey.
 * Targets of any other type, and repositories without a Log, produce no output.
 */
using RenmeNo.Commons;
using RenmeNo.Enums;
using RenmeNo.Extension;
using RenmeNo.Repositories;

namespace RenmeNo.Attributes
{
    /// <summary>
    /// 寫進WixCustomAction.log，紀錄Registry
    /// </summary>
    public class LogRegistryKeyViewAttribute : BaseProxyAttribute
    {
        /// <summary>
        /// 方法執行前
        /// </summary>
        /// <param name="actionExecutingContext"></param>
        public override void OnActionExecuting(IActionContext actionExecutingContext)
        {
            // The type test makes this hook do nothing on other targets, so the cast below cannot
            // yield null.
            if (actionExecutingContext.InvocationTarget is RegistryKeyRepository)
            {
                var info = actionExecutingContext.InvocationTarget as RegistryKeyRepository;
                if (info?.Log != null)
                    info.Log(LogLevelEx.DEFAULT,
                        string.Format(LogFormatManager.RegistryKeyStart,
                                            info.BaseKey.View.ToString()));
            }
        }
        /// <summary>
        /// 方法執行後
        /// </summary>
        /// <param name="actionExecutedContext"></param>
        public override void OnActionExecuted(IActionContexted actionExecutedContext)
        {
            // Mirrors the start check; the end line reports the same BaseKey view.
            if (actionExecutedContext.InvocationTarget is RegistryKeyRepository)
            {
                var info = actionExecutedContext.InvocationTarget as RegistryKeyRepository;
                if (info?.Log != null)
                    info.Log(LogLevelEx.DEFAULT,
                        string.Format(LogFormatManager.RegistryKeyEnd,
                                            info.BaseKey.View.ToString()));

            }
        }
    }
}
