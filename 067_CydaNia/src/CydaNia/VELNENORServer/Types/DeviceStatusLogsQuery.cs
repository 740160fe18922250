/*
 * Query input: a status, a message id filter and a StartRecord/MaxRecord paging pair.
 */
namespace CydaNia.VELNENORServer.Types
{
    public class DeviceStatusLogsQuery
    {
        public int DeviceStatus;
        public string[] MessageIDs;
        public int StartRecord;
        public int MaxRecord;
    }
}
