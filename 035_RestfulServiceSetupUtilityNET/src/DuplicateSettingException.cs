/*
 * Exception that only passes a caller-supplied message to the base class.
 */
using System;

namespace RestfulServiceSetupUtility.NET
{    
    public class DuplicateSettingException : Exception
    {
      public DuplicateSettingException(string strMessage) : base(strMessage)
	    {

	    }   
    }
}
