// Written from its caller (128 BaseDecorator.GetDecorators): the classes of one namespace of an
// assembly by simple name (key and value: BaseDecorator matches the key and puts the namespace before the value).
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Core.Utility.CommandUtil.Util
{
    public class ReflectionUtil
    {
        public Dictionary<string, string> GetAllClassesInNamespace(Assembly assembly, string nameSpace)
        {
            return assembly.GetTypes()
                .Where(t => t.IsClass && t.Namespace == nameSpace && !t.IsNested)
                .ToDictionary(t => t.Name, t => t.Name);
        }
    }
}
