/*
 * Exception that carries only a caller-supplied message and adds no members.
 */
using System;

namespace RestfulServiceSetupUtility.NET
{    
    public class InvalidWebConfigFormatException : Exception
    {
        public InvalidWebConfigFormatException(string strMessage) : base(strMessage)
        {

        }
    }
}
