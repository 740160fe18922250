// Written from its callers (128 BaseDecorator.GetDecorators, 131 HttpCmdHandler, 132 PostConnCmdHandler/TsAuditingPostCmdHandler):
// the classes of one namespace of an assembly, keyed by the upper-cased simple name the callers look up (BaseDecorator
// matches keys case-insensitively), valued by the simple name the callers put the namespace before.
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
                .ToDictionary(t => t.Name.ToUpper(), t => t.Name);
        }
    }
}
