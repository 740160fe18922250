/*
 * Signals that a required log element or group was not found.
 */
using System;

namespace AlmeZo.CALLEDOR.LogProcessor.InsertAction
{
	
	public class LogFieldNotFoundException : Exception
	{
		public LogFieldNotFoundException(string msg) : base(msg)
		{
		}
	}

}
