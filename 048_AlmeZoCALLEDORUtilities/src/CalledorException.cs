using System;

namespace AlmeZo.CALLEDOR
{
    /// <summary>Base of the product's own exceptions (ConnectionPoolException, DbAccessException, ...).</summary>
    public class CalledorException : Exception
    {
        public CalledorException(string message) : base(message)
        {
        }
    }
}
