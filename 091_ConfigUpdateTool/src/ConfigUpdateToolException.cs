/*
 * Exception raised when the argument list is malformed; Main reports it as an invalid parameter.
 */
using System;

namespace ConfigUpdateTool
{
    public class ConfigUpdateToolException : System.ApplicationException
    {
        public ConfigUpdateToolException(string message)
            : base(message)
        {
        }
    }
}
