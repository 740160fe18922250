/*
 * Creates a command handler for an ID by loading the DLL named in the XML mapping and
 * instantiating the mapped class by its name.
 */
using System.Collections.Generic;
using System.Reflection;

namespace AlmeZo.CALLEDOR.CmdProcessor.NET
{
    public class cmdHandlerFactory
    {
        private Dictionary<int, Assembly> _plugins = new Dictionary<int,Assembly>();
        private readonly CmdIDHandlerMapping _map = new CmdIDHandlerMapping();

        public cmdHandlerFactory()
        { 
        }

        /// <summary>
        /// An ID with no mapping gives an empty DLL name, which Assembly.LoadFrom rejects with an
        /// exception. An unknown class name in a loaded DLL gives null, and a type that does not
        /// implement ICmdHandler makes the cast throw.
        /// </summary>
        public ICmdHandler getCmdHandler(int cmdID)
        {
            Assembly assembly = null;

            if (_plugins.ContainsKey(cmdID))
            {
                assembly = _plugins[cmdID];
            }
            else
            {
                assembly = Assembly.LoadFrom(_map.GetDllName(cmdID));
            }
            
            string classType = _map.GetClassName(cmdID);
            
            return (ICmdHandler) assembly.CreateInstance(classType);
        }
    }
}
