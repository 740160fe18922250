/*
 * Declares key-value variable access where every call returns a CMEFErrorCode and reads deliver
 * data through out parameters.
 */
using Core.Common.CommonDefinition.Error;
using System.Collections.Generic;

namespace Core.Utility.CommandUtil.Util.Interface
{
    public interface IVariableUtil
    {
        CMEFErrorCode GetAllVariable(out Dictionary<string, string> variableDict);
        CMEFErrorCode GetValueByKey(string key, out string value);
        CMEFErrorCode SetValueByKey(string key, string value);

    }
}
