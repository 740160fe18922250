/*
 * Static factory methods wrap a parameter name and its value source (a message field id with
 * optional path, a local variable name, or a special value name) in an IParameterBinding.
 */
namespace AlmeZo.CALLEDOR.LogProcessor.InsertAction
{
	/// <summary>
	/// Message bindings without a path get an empty string rather than null.
	/// </summary>
	public class ParamBindingFactory
	{
		public static IParameterBinding BindingFromMessage(string paramName, int slfId, string path)
		{
			// The binding's constructor takes the field id first and the parameter name second,
			// the reverse of this method's order.
			return new BindParamFromMessage(slfId, paramName, path);
		}

		public static IParameterBinding BindingFromMessage(string paramName, int slfId)
		{
			return new BindParamFromMessage(slfId, paramName, string.Empty);
		}

		public static IParameterBinding BindingFromVariable(string paramName, string variableName)
		{
			return new BindParamFromVariable(paramName, variableName);
		}

		public static IParameterBinding BindingFromSpecialValue(string paramName, string specialValName)
		{
			return new BindParamFromSpecialValue(paramName, specialValName);
		}
	}
}
