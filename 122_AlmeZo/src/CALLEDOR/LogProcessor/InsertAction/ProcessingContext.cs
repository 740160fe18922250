/*
 * Holds named string variables that commands read and append to during processing.
 */
using System.Collections.Generic;

namespace AlmeZo.CALLEDOR.LogProcessor.InsertAction
{
	public class LocalVariableCollection : Dictionary<string,string>
	{
	}

	public class ProcessingContext
	{
		LocalVariableCollection m_localVars = new LocalVariableCollection();
		public LocalVariableCollection LocalVariables
		{
			get { return m_localVars; }
		}
	}
}
