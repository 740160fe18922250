/*
 * Logs the target's SQL connection string before and after the proxied action, with any non-empty
 * password masked. Both hooks take the Log delegate from the target as a BaseLib and the
 * connection from it as an ISqlConnection, and log nothing when Log is null.
 */
using System.Data.SqlClient;
using RenmeNo.Commons;
using RenmeNo.Enums;
using RenmeNo.Extension;
using RenmeNo.Interfaces;

namespace RenmeNo.Attributes
{
    public class LogSqlConnectionAttribute : BaseProxyAttribute
    {
        public override void OnActionExecuting(IActionContext actionExecutingContext)
        {
            var logFunc = (actionExecutingContext.InvocationTarget as BaseLib).Log;
            if (logFunc != null)
            {
                var connStrBuilder = new SqlConnectionStringBuilder((actionExecutingContext.InvocationTarget as ISqlConnection).conn.ConnectionString);
                // An empty password is left as is; otherwise Mask() replaces it, and the builder's
                // ToString writes the masked value back into the logged string.
                connStrBuilder.Password = string.IsNullOrEmpty(connStrBuilder.Password) ? connStrBuilder.Password : connStrBuilder.Password.Mask();
                logFunc(LogLevelEx.DEFAULT, string.Format(LogFormatManager.SqlConnectionStart, connStrBuilder.ToString()));
            }
        }

        public override void OnActionExecuted(IActionContexted actionExecutedContext)
        {
            var logFunc = (actionExecutedContext.InvocationTarget as BaseLib).Log;
            if (logFunc != null)
            {
                // The connection string is read again here, so any change made to it during the
                // action appears in the end entry.
                var connStrBuilder = new SqlConnectionStringBuilder((actionExecutedContext.InvocationTarget as ISqlConnection).conn.ConnectionString);
                connStrBuilder.Password = string.IsNullOrEmpty(connStrBuilder.Password) ? connStrBuilder.Password : connStrBuilder.Password.Mask();
                logFunc(LogLevelEx.DEFAULT, string.Format(LogFormatManager.SqlConnectionEnd, connStrBuilder.ToString()));
            }
        }
    }
}
