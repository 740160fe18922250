/*
 * Binds the INI wrapper to LogForwarder.ini and adds no members of its own.
 */
namespace LogForwarder.Config
{
    internal class LogForwarderINI : IniWrapper
    {
        public LogForwarderINI() :base("LogForwarder.ini")
        {
        }

        ~LogForwarderINI()
        {

        }
    }
}
