/*
 * Looks up strings in the Resource class's resource table through one shared ResourceManager; an
 * unknown key returns null.
 */
using System;
using System.Text;
using System.Resources;

namespace AlmeZo.CALLEDOR.LogProcessor
{
    class ResourceHelper
    {
        private static ResourceManager m_resourceMgr;

        static ResourceHelper()
        {
            m_resourceMgr = new ResourceManager(typeof(Resource));
        }

        public static string GetString(String key)
        {
            return m_resourceMgr.GetString(key);
        }
    }
}
