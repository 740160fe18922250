/*
 * Returns a fixed installation root path, ending in a backslash, with no configuration lookup.
 */
namespace Core.Utility.CommandUtil.Util
{
    public class TMCMConfigUtil
    {

        public string GetTMCMInstallationRootPath()
        {
            return "C:\\Program Files (x86)\\AlmeZo\\Control Manager\\";
        }

    }
}
