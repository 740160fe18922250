/*
 * Binds the INI wrapper to config.ini and holds a static CEF support flag that starts as true.
 */
namespace LogForwarder.Config
{
    internal class ConfigINI : IniWrapper
    {
        public static bool IsCEFFormatSupportted = true;
        public ConfigINI() : base("config.ini")
        {
        }

        ~ConfigINI()
        {

        }
    }

}
