using System;

namespace AlmeZo.CALLEDOR.Utilities
{
    /// <summary>Base of the utility classes' exceptions (MessageUtilityException, MenuBuilderException, ...).</summary>
    public class UtilityException : Exception
    {
        public UtilityException(string message) : base(message)
        {
        }
    }
}
