/*
 * Exception type for this module that passes only a message to CalledorException.
 */
namespace AlmeZo.CALLEDOR.Utilities.LogAggregateModule
{
    public class LogAggregateModuleException : CalledorException
    {
        public LogAggregateModuleException(string message) : base(message)
        {
        }
    }
}
