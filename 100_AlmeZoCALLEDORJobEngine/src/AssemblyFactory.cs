/*
 * Resolves a DLL name to a loaded assembly for function job steps. It looks first in _plugins,
 * then in WebUI\WebApp\Bin beside the entry assembly, and otherwise passes the name straight to
 * Assembly.LoadFrom.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;


namespace AlmeZo.CALLEDOR.JobEngine
{
    public class AssemblyFactory
    {
        private Dictionary<string, Assembly> _plugins = new Dictionary<string, Assembly>();

        public AssemblyFactory()
        {

        }
        public Assembly GetAssembly(string strDllName)
        {
            Assembly objAssembly = null;
            if (_plugins.ContainsKey(strDllName))
            {
                objAssembly = _plugins[strDllName];
            }
            else
            {
                // Example: an entry assembly in C:\Svc and the name Jobs.dll give
                // C:\Svc\WebUI\WebApp\Bin\Jobs.dll.
                String pathDll = Path.Combine(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "WebUI", "WebApp", "Bin"), strDllName);

                if (File.Exists(pathDll))
                {
                    objAssembly = Assembly.LoadFrom(pathDll);
                }
                else
                {
                    objAssembly = Assembly.LoadFrom(strDllName);
                }
            }

            return objAssembly;
        }
    }
}
