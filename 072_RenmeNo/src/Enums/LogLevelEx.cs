/*
 * Log levels numbered 0 to 7, rising from DEFAULT and ALL up to OFF.
 */
namespace RenmeNo.Enums
{
    public enum LogLevelEx
    {
        DEFAULT = 0,
        ALL = 1,
        DEBUG = 2,
        INFO = 3,
        WARN = 4,
        ERROR = 5,
        FATAL = 6,
        OFF = 7
    }
}
