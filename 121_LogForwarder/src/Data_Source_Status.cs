/*
 * Lists the status values a data source can report: unknown, online, offline.
 */
namespace LogForwarder
{
    public enum Data_Source_Status
    {
        Unknown = 0,
        Online = 1,
        Offline = 2
    }

}
