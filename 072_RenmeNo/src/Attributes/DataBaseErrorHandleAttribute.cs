/*
 * When a proxied action raises an exception, its invocation target is cast to ISqlConnection and
 * that target's connection is closed if it exists and is open.
 */
using System.Data;
using RenmeNo.Extension;
using RenmeNo.Interfaces;

namespace RenmeNo.Attributes
{
    public class DataBaseErrorHandleAttribute : ExceptionProxyAttribute
    {
        public DataBaseErrorHandleAttribute() : base(false) { }

        /// <summary>
        /// 處理Customaction exception
        /// </summary>
        public override void OnException(IActionException actionException)
        {
            // Assumes the target implements ISqlConnection; the checks below guard only the
            // connection itself.
            var conn = ((actionException.InvocationTarget as ISqlConnection).conn);

            if (conn != null && conn.State == ConnectionState.Open)
                conn.Close();
        }
    }
}
