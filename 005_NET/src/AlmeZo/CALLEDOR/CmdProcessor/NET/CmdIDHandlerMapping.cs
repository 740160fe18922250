/*
 * Maps a numeric command ID to the DLL path and class name of its handler by querying
 * CmdProcessorNETHandler.xml, which the constructor opens once relative to the working directory.
 * Both lookups run the same XPath to find the Handler element whose ID attribute matches, then
 * read one attribute of that element.
 */
using AlmeZo.CALLEDOR.Utilities.XmlUtility;

namespace AlmeZo.CALLEDOR.CmdProcessor.NET
{
    public class CmdIDHandlerMapping
    {
        private readonly XmlQuery _xmlQuery;
        private readonly string _filename="CmdProcessorNETHandler.xml";

        public CmdIDHandlerMapping()
        {
            _xmlQuery = new XmlQuery(_filename); 
        }

        public string GetDllName(int cmdID)
        {
            string ret = string.Empty;

            if (null != _xmlQuery)
            {
                // Get data
                XmlQuery.EvalString param = delegate(string Name)
                {
                    // Each call of the delegate overwrites ret. With several matches the last one
                    // wins, and with no match the empty string is returned.
                    ret = Name;
                };

                string query = string.Format("/CmdProcessorNETHandler/Handler[@ID='{0}']", cmdID);
                _xmlQuery.Select(_xmlQuery.Select(query), "@DllName", param);
            }

            return ret;
        }

        public string GetClassName(int cmdID)
        {
            string ret = string.Empty;

            if (null != _xmlQuery)
            {
                // Get data
                XmlQuery.EvalString param = delegate(string Name)
                {
                    ret = Name;
                };

                string query = string.Format("/CmdProcessorNETHandler/Handler[@ID='{0}']", cmdID);
                _xmlQuery.Select(_xmlQuery.Select(query), "@ClassName", param);
            }

            return ret;
        }
    }
}
