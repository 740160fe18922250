/*
 * Reports which method called GetCallerName by reading the current call stack.
 */
namespace AlmeZo.CALLEDOR.Utilities.PolicyDatabaseWrapper
{
    public class LogUtil
    {
        public static string GetCallerName()
        {
            var method = new System.Diagnostics.StackTrace();

            // Frame 0 is GetCallerName itself, so frame 1 is its caller.
            return (method.GetFrame(1).GetMethod()).Name;
        }
    }
}
